/*
 * Sends a bound Color to a ColorEvent, either at once or eased per channel over smoothTime. With a
 * positive smoothTime, a change only records the target and enables the component. Update then
 * steps r, g, b and a with SmoothDamp and sends each eased color until the largest channel gap
 * falls below Mathf.Epsilon.
 */
using UnityEngine;

namespace DataBinding
{
    [System.Serializable]
    public sealed class ColorBind : BindView<Color>
    {
        [SerializeField]
        float smoothTime;
        [SerializeField]
        ColorEvent colorEvent;

        Color current = Color.white;
        Color target = Color.white;
        Color velocity = Color.clear;

        public override void Init(IBindable source)
        {
            base.Init(source);

            target = binding.Get();
            current = target;
            colorEvent.Invoke(current);
        }

        protected override void OnDataChanged(Color color)
        {
            target = color;

            // When smoothTime is at or near zero, the component stays disabled and the new color
            // is sent immediately.
            if (smoothTime > Mathf.Epsilon)
            {
                enabled = true;
                return;
            }

            enabled = false;
            current = target;
            colorEvent.Invoke(target);
        }

        void OnEnable()
        {
            // Keeps a component with no easing from running Update at all.
            if (smoothTime < Mathf.Epsilon)
            {
                enabled = false;
            }
        }

        void OnDisable()
        {
            // Resetting velocity makes each new ease start from rest.
            velocity = Color.clear;
        }

        void Update()
        {
            // Takes the largest per-channel difference; for example, current (1,0,0,1) against
            // target (0,0,1,1) gives 1.
            var dist = Mathf.Abs(current.a - target.a);
            dist = Mathf.Max(dist, Mathf.Abs(current.r - target.r));
            dist = Mathf.Max(dist, Mathf.Abs(current.g - target.g));
            dist = Mathf.Max(dist, Mathf.Abs(current.b - target.b));

            if (dist < Mathf.Epsilon)
            {
                colorEvent.Invoke(target);
                enabled = false;
                return;
            }

            current.r = Mathf.SmoothDamp(current.r, target.r, ref velocity.r, smoothTime);
            current.g = Mathf.SmoothDamp(current.g, target.g, ref velocity.g, smoothTime);
            current.b = Mathf.SmoothDamp(current.b, target.b, ref velocity.b, smoothTime);
            current.a = Mathf.SmoothDamp(current.a, target.a, ref velocity.a, smoothTime);

            colorEvent.Invoke(current);
        }
    }
}
