/*
 * Shows an image panel and fades its color linearly over a duration, returning a promise that
 * resolves when the fade ends. A fade that ends at alpha 0.01 or below also deactivates the panel.
 * The initalised flag lets Awake hide the panel on its first wake, but only if no fade was
 * requested before. DrawAfter reorders the panel among target's siblings, and a click runs the
 * stored action once.
 */
using DG.Tweening;
using AlneRen.Unity.Utilities;
using Promises;
using UnityEngine;
using UnityEngine.UI;
using Curves = AlneRen.Unity.Utilities.Curves;
using UnityEngine.EventSystems;
using System;

public class ColorPanel : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    Image image = null;
    Coroutine routine = null;
    /// <summary>
    /// Set by Awake or by the first SetOpacity/SetColor call. SetActive(true) on an inactive object
    /// runs Awake, so setting the flag first stops Awake from hiding a panel that was just shown.
    /// </summary>
    bool initalised = false;
    Action clickAction = null;

    void Awake()
    {
        if (!initalised)
        {
            gameObject.SetActive(false);
            initalised = true;
        }
    }

    public IPromise SetOpacity(float value, float duration = 0)
    {
        if (!initalised)
        {
            initalised = true;
        }
        gameObject.SetActive(true);
        // Keeps RGB and changes only alpha; for example, SetOpacity(0, 0.5f) fades to transparent
        // over half a second and then hides the panel.
        return SetColor(image.color.SetAlpha(value), duration);
    }

    public IPromise SetColor(Color value, float duration = 0)
    {
        Promise promise = Promise.Create();
        try
        {
            if (!initalised)
            {
                initalised = true;
            }

            gameObject.SetActive(true);

            // Stops a running fade first. The start color is read after this, so the new fade
            // begins wherever the interrupted one left the color.
            if (routine != null)
            {
                image.StopAnimation(routine);
            }

            var from = image.color;
            var to = value;

            if (image == null)
            {
                promise.Reject(new NullReferenceException());
                return promise;
            }
            else
            {
                routine = image.Animate(((x, t) => x.color = Color.Lerp(from, to, t)), duration, Curves.Linear, x =>
                {
                    if (x.color.a <= 0.01f)
                    {
                        gameObject.SetActive(false);
                    }

                    promise.Resolve();
                });
            }
        }
        catch (Exception ex)
        {
            // Exceptions become rejections, so callers see failures through the promise rather
            // than as a throw.
            promise.Reject(ex);
        }
       
        return promise;
    }

    void OnDestroy()
    {
        if (routine != null)
        {
            image.StopAnimation(routine);
        }
    }

    public void DrawAfter(Transform target)
    {
        var currentIndex = 0;

        // Walks target's siblings with a running index, skipping this panel. On reaching target,
        // it puts this panel at the running index and target one place after it.
        foreach (Transform sibling in target.parent)
        {
            if (sibling == transform) continue;

            if (sibling == target)
            {
                transform.SetSiblingIndex(currentIndex);
                currentIndex++;
            }

            sibling.SetSiblingIndex(currentIndex);

            currentIndex++;
        }

        transform.parent.SetSiblingIndex(target.transform.GetSiblingIndex());
    }

    public void AddSingleUseClickHandler(Action action)
    {
        // Replaces any earlier handler rather than adding to it.
        clickAction = action;
    }

    public void RemoveClickHandler()
    {
        clickAction = null;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Copied and cleared before invoking, so the action runs at most once, and an action that
        // registers a new handler keeps it.
        var action = clickAction;
        clickAction = null;
        action.SafeInvoke();
    }
}
