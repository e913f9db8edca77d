// Stand-in for AlneRen.Unity.Utilities: easing curves, a coroutine-driven Animate/StopAnimation on components, and Vector2.ToVector3.
using System;
using System.Collections;
using UnityEngine;

namespace AlneRen.Unity.Utilities
{
    // Each call gives a new curve over 0..1, so a caller may change its copy.
    public static class Curves
    {
        public static AnimationCurve Linear => AnimationCurve.Linear(0f, 0f, 1f, 1f);
        public static AnimationCurve EaseInOut => AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        public static AnimationCurve EaseOut => new AnimationCurve(new Keyframe(0f, 0f, 0f, 2f), new Keyframe(1f, 1f, 0f, 0f));
    }

    public static class VectorExtensions
    {
        public static Vector3 ToVector3(this Vector2 v) => new Vector3(v.x, v.y, 0f);
    }
}

// Animate and StopAnimation are declared outside AlneRen.Unity.Utilities: callers with only
// `using UnityEngine` (PizzaView) call them while naming Curves in full.
namespace UnityEngine
{
    public static class AnimationExtensions
    {
        // Calls step with the curve's value for the elapsed fraction each frame, ends exactly on the curve's
        // value at 1, then onComplete. A duration of 0 finishes at once, inside the call. It stops if the
        // target is destroyed.
        public static Coroutine Animate<T>(this T target, Action<T, float> step, float duration, AnimationCurve curve, Action onComplete = null) where T : Component
        {
            return Animate(target, step, duration, curve, _ => onComplete?.Invoke());
        }

        public static Coroutine Animate<T>(this T target, Action<T, float> step, float duration, AnimationCurve curve, Action<T> onComplete) where T : Component
        {
            return AnimationRunner.Instance.StartCoroutine(Run(target, step, duration, curve, onComplete));
        }

        static IEnumerator Run<T>(T target, Action<T, float> step, float duration, AnimationCurve curve, Action<T> onComplete) where T : Component
        {
            for (float time = 0f; time < duration; time += Time.deltaTime)
            {
                step(target, curve.Evaluate(time / duration));
                yield return null;
                if (target == null)
                {
                    yield break;
                }
            }
            step(target, curve.Evaluate(1f));
            onComplete?.Invoke(target);
        }

        public static void StopAnimation(this Component target, Coroutine animation)
        {
            if (animation != null && AnimationRunner.Exists)
            {
                AnimationRunner.Instance.StopCoroutine(animation);
            }
        }
    }

    // The hidden object animations run on, kept across scene loads; made again after an engine reset.
    internal sealed class AnimationRunner : MonoBehaviour
    {
        static AnimationRunner instance;

        internal static bool Exists => instance != null;

        internal static AnimationRunner Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("[Animate]");
                    go.hideFlags = HideFlags.HideInHierarchy;
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<AnimationRunner>();
                }
                return instance;
            }
        }
    }
}
