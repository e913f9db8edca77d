/*
 * Turns a bound float into text with format after multiplying by ratio. It either sends the text
 * at once or eases toward the target with SmoothDamp until within sleepMargin, then sends the
 * exact target and disables itself.
 */
using UnityEngine;

namespace DataBinding
{
    public sealed class FormattedFloat : BindView<float>
    {
        [SerializeField]
        float smoothTime;
        [SerializeField]
        StringEvent stringEvent;

        float current;
        float target;
        float velocity;

        /// <summary>
        /// Multiline lets the inspector edit a format that spans several lines.
        /// </summary>
        [SerializeField, Multiline]
        string format = "{0}";
        [SerializeField]
        float ratio = 1f;
        [SerializeField]
        float sleepMargin = 0.01f;

        public override void Init(IBindable source)
        {
            base.Init(source);

            current = binding.Get();
            target = current;
            Set(current);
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
            Set(target);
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
            if (Mathf.Abs(current - target) < sleepMargin)
            {
                Set(target);
                enabled = false;
                return;
            }

            current = Mathf.SmoothDamp(current, target, ref velocity, smoothTime);
            Set(current);
        }

        void Set(float value)
        {
            // For example, format "{0:0.0}%" with ratio 100 turns 0.256 into "25.6%".
            stringEvent.Invoke(string.Format(format, value * ratio));
        }
    }
}
