/*
 * Turns a bound int into text with format, either at once or eased. When easing, a float position
 * moves toward the int target with SmoothDamp, and each frame its truncated value is formatted.
 * Easing stops when Mathf.Approximately reports the float equal to the target, which is then
 * formatted exactly.
 */
using UnityEngine;

namespace DataBinding
{
    public sealed class FormattedInt : BindView<int>
    {
        [SerializeField]
        float smoothTime;
        [SerializeField]
        StringEvent stringEvent;

        /// <summary>
        /// The position is a float so SmoothDamp can move it between whole numbers.
        /// </summary>
        float current;
        int target;
        float velocity;

        [SerializeField]
        string format = "{0}";

        public override void Init(IBindable source)
        {
            base.Init(source);

            current = binding.Get();
            target = binding.Get();
            Set(target);
        }

        protected override void OnDataChanged(int value)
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
                enabled = false;
            }
        }

        void OnDisable()
        {
            velocity = 0f;
        }

        void Update()
        {
            if (Mathf.Approximately(current, target))
            {
                Set(target);
                enabled = false;
                return;
            }

            current = Mathf.SmoothDamp(current, target, ref velocity, smoothTime);
            // The cast truncates toward zero; for example, 4.9 shows as "4" and -2.7 as "-2".
            Set((int)current);
        }

        void Set(int value)
        {
            stringEvent.Invoke(string.Format(format, value));
        }
    }
}
