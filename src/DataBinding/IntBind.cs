/*
 * Sends a bound int to an IntEvent. With a positive smoothTime, a change enables the component and
 * Update moves a float position with SmoothDamp. Otherwise the value is sent at once and the
 * component stays disabled.
 */
using UnityEngine;

namespace DataBinding
{
    /// <summary>
    /// Eases an int, sending truncated values while in motion.
    /// </summary>
    public sealed class IntBind : BindView<int>
    {
        [SerializeField]
        float smoothTime;
        [SerializeField]
        IntEvent intEvent;

        float current;
        int target;
        float velocity;

        public override void Init(IBindable source)
        {
            base.Init(source);

            current = binding.Get();
            target = binding.Get();
            intEvent.Invoke(target);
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
            intEvent.Invoke(target);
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
            // Resetting velocity makes the next ease start from rest.
            velocity = 0f;
        }

        void Update()
        {
            // Because of SmoothDamp's tail this takes many frames before it snaps to
            // target.
            if (Mathf.Approximately(current, target))
            {
                intEvent.Invoke(target);
                enabled = false;
                return;
            }

            current = Mathf.SmoothDamp(current, target, ref velocity, smoothTime);
            // The cast truncates toward zero, so easing from 0 to 5 sends values no higher than 4,
            // often the same one over several frames, until the snap sends 5.
            intEvent.Invoke((int)current);
        }
    }
}
