using System;
using System.Collections;
using Promises;
using UnityEngine;

/// <summary>
/// Base of the views: fades its CanvasGroup in and out on simulated time, calling
/// ViewWillAppear, ViewDidAppear, ViewWillDisappear and ViewDidDisappear in that order. A view
/// that is out is inactive; one that nobody brought in hides itself on Start.
/// </summary>
public class View : MonoBehaviour, IView
{
    [SerializeField]
    private float transitionTime = 0.25f;

    private CanvasGroup canvasGroup;
    private Coroutine routine = null;
    private Promise pending = null;
    private bool initalised = false;

    public ViewState ViewState { get; private set; }

    public event Action<ViewState, ViewState> OnViewStateChanged;

    /// <summary>
    /// True unless a view turns it off in Initalise: interaction is then off while it transitions.
    /// </summary>
    public bool DisableInteractionForTransition { get; protected set; }

    public bool Interactable { get; private set; }

    private CanvasGroup Group
    {
        get
        {
            if (canvasGroup == null)
            {
                canvasGroup = GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                {
                    canvasGroup = gameObject.AddComponent<CanvasGroup>();
                }
            }
            return canvasGroup;
        }
    }

    protected virtual void Awake()
    {
        EnsureInitalised();
    }

    private void EnsureInitalised()
    {
        if (!initalised)
        {
            initalised = true;
            Initalise();
        }
    }

    /// <summary>
    /// Called once, from Awake; views set their defaults here after calling the base.
    /// </summary>
    protected virtual void Initalise()
    {
        DisableInteractionForTransition = true;
        Interactable = true;
    }

    protected virtual void Start()
    {
        if (ViewState == ViewState.Out)
        {
            gameObject.SetActive(false);
        }
    }

    protected virtual void OnEnable()
    {
    }

    protected virtual void OnDisable()
    {
    }

    public virtual void ViewWillAppear()
    {
    }

    public virtual void ViewDidAppear()
    {
    }

    public virtual void ViewWillDisappear()
    {
    }

    public virtual void ViewDidDisappear()
    {
    }

    public void SetInteractable(bool enabled)
    {
        Interactable = enabled;
        Group.interactable = enabled;
        Group.blocksRaycasts = enabled;
    }

    /// <summary>
    /// A view already in, or coming in, is left as it is and gets the same promise back. One
    /// going out turns round; the promise of that transition is never resolved.
    /// </summary>
    public IPromise TransitionIn(bool instant = false)
    {
        if (ViewState == ViewState.In || ViewState == ViewState.TransitioningIn)
        {
            return PendingOrResolved();
        }

        if (ViewState == ViewState.Out)
        {
            Group.alpha = 0f;
        }
        gameObject.SetActive(true);
        EnsureInitalised();
        StopTransition();
        pending = Promise.Create();
        var promise = pending;

        if (DisableInteractionForTransition)
        {
            SetInteractable(false);
        }
        SetState(ViewState.TransitioningIn);
        ViewWillAppear();

        Fade(1f, instant, () =>
        {
            SetInteractable(true);
            SetState(ViewState.In);
            ViewDidAppear();
            promise.Resolve();
        });
        return promise;
    }

    /// <summary>
    /// A view already out, or going out, is left as it is and gets the same promise back. Once
    /// out, the view's object is made inactive.
    /// </summary>
    public IPromise TransitionOut(bool instant = false)
    {
        if (ViewState == ViewState.Out || ViewState == ViewState.TransitioningOut)
        {
            return PendingOrResolved();
        }

        StopTransition();
        pending = Promise.Create();
        var promise = pending;

        if (DisableInteractionForTransition)
        {
            SetInteractable(false);
        }
        SetState(ViewState.TransitioningOut);
        ViewWillDisappear();

        Fade(0f, instant, () =>
        {
            SetState(ViewState.Out);
            ViewDidDisappear();
            gameObject.SetActive(false);
            promise.Resolve();
        });
        return promise;
    }

    private IPromise PendingOrResolved()
    {
        if (pending == null)
        {
            pending = Promise.Create();
            pending.Resolve();
        }
        return pending;
    }

    private void SetState(ViewState state)
    {
        var previous = ViewState;
        ViewState = state;
        OnViewStateChanged.SafeInvoke(previous, state);
    }

    private void StopTransition()
    {
        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
        }
    }

    private void Fade(float to, bool instant, Action onComplete)
    {
        if (instant || transitionTime <= 0f || !gameObject.activeInHierarchy)
        {
            Group.alpha = to;
            onComplete();
            return;
        }
        routine = StartCoroutine(FadeRoutine(to, onComplete));
    }

    private IEnumerator FadeRoutine(float to, Action onComplete)
    {
        var from = Group.alpha;
        var elapsed = 0f;
        while (elapsed < transitionTime)
        {
            yield return null;
            elapsed += Time.deltaTime;
            Group.alpha = Mathf.Lerp(from, to, elapsed / transitionTime);
        }
        routine = null;
        onComplete();
    }
}
