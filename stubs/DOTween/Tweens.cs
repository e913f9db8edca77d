// Stand-in for DOTween (DG.Tweening): DOScale, DOMoveY and OnComplete, run as coroutines on simulated time with DOTween's default OutQuad ease.
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public class Tween
    {
        internal TweenCallback onComplete;
    }

    // Starts on the next frame (values captured then, as DOTween does); stops if its target is destroyed.
    public class Tweener : Tween
    {
        internal Tweener(Object target, float duration, Action start, Action<float> apply)
        {
            TweenRunner.Instance.StartCoroutine(Run(target, duration, start, apply));
        }

        IEnumerator Run(Object target, float duration, Action start, Action<float> apply)
        {
            yield return null;
            if (target == null)
            {
                yield break;
            }
            start();
            for (float elapsed = Time.deltaTime; ; elapsed += Time.deltaTime)
            {
                float t = duration > 0f ? Mathf.Clamp01(elapsed / duration) : 1f;
                apply(t * (2f - t));
                if (t >= 1f)
                {
                    break;
                }
                yield return null;
                if (target == null)
                {
                    yield break;
                }
            }
            onComplete?.Invoke();
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T OnComplete<T>(this T tween, TweenCallback action) where T : Tween
        {
            tween.onComplete = action;
            return tween;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            Vector3 from = default;
            return new Tweener(target, duration, () => from = target.localScale,
                t => target.localScale = Vector3.LerpUnclamped(from, Vector3.one * endValue, t));
        }

        public static Tweener DOMoveY(this Transform target, float endValue, float duration)
        {
            float from = 0f;
            return new Tweener(target, duration, () => from = target.position.y,
                t =>
                {
                    var position = target.position;
                    position.y = Mathf.LerpUnclamped(from, endValue, t);
                    target.position = position;
                });
        }
    }

    // The hidden object tweens run on, kept across scene loads; made again after an engine reset.
    internal sealed class TweenRunner : MonoBehaviour
    {
        static TweenRunner instance;

        internal static TweenRunner Instance
        {
            get
            {
                if (instance == null)
                {
                    var go = new GameObject("[DOTween]");
                    // Hidden from the hierarchy here; DOTween's own [DOTween] object stays visible
                    // under DontDestroyOnLoad.
                    go.hideFlags = HideFlags.HideInHierarchy;
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<TweenRunner>();
                }
                return instance;
            }
        }
    }
}
