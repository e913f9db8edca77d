/*
 * Sends a bound float, multiplied by ratio, to a FloatEvent, either at once or eased with
 * SmoothDamp over smoothTime. Easing stops once the value is within sleepMargin of the target; the
 * exact target is then sent and the component disables itself.
 */
using UnityEngine;

namespace DataBinding
{
    public sealed class FloatBind : BindView<float>
    {
        [SerializeField]
        float smoothTime;
        [SerializeField]
        FloatEvent floatEvent;

        float current;
        float target;
        float velocity;

        [SerializeField] float ratio = 1f;
        [SerializeField]
        float sleepMargin = 0.01f;

        public override void Init(IBindable source)
        {
            base.Init(source);

            // Holds and sends the bound value, so an enabled view does not ease it toward zero.
            current = binding.Get();
            target = current;
            floatEvent.Invoke(current * ratio);
        }

        protected override void OnDataChanged(float value)
        {
            target = value;

            if (smoothTime > Mathf.Epsilon)
            {
                enabled = true;
                return;
            }

            enabled = false;
            current = target;
            floatEvent.Invoke(target * ratio);
        }

        void OnEnable()
        {
            if (smoothTime < Mathf.Epsilon)
            {
                // Also clamps a negative inspector value to zero.
                smoothTime = 0f;
                enabled = false;
            }
        }

        void OnDisable()
        {
            velocity = 0f;
        }

        void Update()
        {
            // For example, with ratio 100, easing from 0 to 10 sends rising values, then exactly
            // 1000 once current is within 0.01 of 10.
            if (Mathf.Abs(current - target) < sleepMargin)
            {
                floatEvent.Invoke(target * ratio);
                enabled = false;
                return;
            }

            current = Mathf.SmoothDamp(current, target, ref velocity, smoothTime);
            floatEvent.Invoke(current * ratio);
        }
    }
}
