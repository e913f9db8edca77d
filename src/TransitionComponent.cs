using System.Collections;
using AlneRen.Unity.Utilities;
using Belremex;
using UnityEngine;

/// <summary>
/// Scales its object along a curve as its time runs between 0 (out) and 1 (in), on simulated
/// time. The scale at time 1 is the object's own scale when the component wakes.
/// </summary>
public class TransitionComponent : MonoBehaviour
{
    [SerializeField]
    private float duration = 0.25f;
    [SerializeField]
    private AnimationCurve curve = Curves.EaseInOut;

    private float time = 1f;
    private bool hasScale = false;
    private Vector3 inScale;
    private Coroutine routine = null;

    void Awake()
    {
        CaptureScale();
    }

    private void CaptureScale()
    {
        if (!hasScale)
        {
            inScale = transform.localScale;
            hasScale = true;
        }
    }

    /// <summary>
    /// Jumps to the given time at once; any transition still playing stops first.
    /// </summary>
    public void SetTime(float value)
    {
        if (routine != null)
        {
            StopCoroutine(routine);
            routine = null;
        }
        Apply(value);
    }

    /// <summary>
    /// A later call wins: the earlier chain is left unfinished, as ColorPanel does with its
    /// promise. Instant, or an inactive object, jumps straight to the end of the mode.
    /// </summary>
    public IAsyncChain Play(TransitionMode mode = TransitionMode.Forward, bool instant = false)
    {
        var chain = new AsyncChain();
        var from = mode == TransitionMode.Forward ? 0f : mode == TransitionMode.Backward ? 1f : time;
        var to = mode == TransitionMode.Forward || mode == TransitionMode.Appear ? 1f : 0f;

        SetTime(from);

        if (instant || duration <= 0f || !gameObject.activeInHierarchy)
        {
            Apply(to);
            chain.Complete();
            return chain;
        }

        routine = StartCoroutine(Animate(from, to, chain));
        return chain;
    }

    private IEnumerator Animate(float from, float to, AsyncChain chain)
    {
        var length = duration * Mathf.Abs(to - from);
        var elapsed = 0f;
        while (elapsed < length)
        {
            yield return null;
            elapsed += UnityEngine.Time.deltaTime;
            Apply(Mathf.Lerp(from, to, elapsed / length));
        }

        Apply(to);
        routine = null;
        chain.Complete();
    }

    private void Apply(float value)
    {
        CaptureScale();
        time = Mathf.Clamp01(value);
        transform.localScale = Vector3.LerpUnclamped(Vector3.zero, inScale, curve.Evaluate(time));
    }
}
