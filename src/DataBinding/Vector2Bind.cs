/*
 * Sends a bound Vector2 to a Vector2Event, either at once or eased over smoothTime with
 * Vector2.SmoothDamp. Both components ease together, and each step is sent until the squared
 * distance to the target falls under Binder.SqrEpsilon. The exact target is then sent and the
 * component disables itself.
 */
using UnityEngine;

namespace DataBinding
{
    public sealed class Vector2Bind : BindView<Vector2>
    {
        [SerializeField]
        float smoothTime;
        [SerializeField]
        Vector2Event vector2Event;

        Vector2 current;
        Vector2 target;
        Vector2 velocity;

        public override void Init(IBindable source)
        {
            base.Init(source);

            // Holds and sends the bound value, so an enabled view does not ease it toward zero.
            current = binding.Get();
            target = current;
            vector2Event.Invoke(current);
        }

        protected override void OnDataChanged(Vector2 value)
        {
            target = value;

            if (smoothTime > Mathf.Epsilon)
            {
                enabled = true;
                return;
            }

            enabled = false;
            current = target;
           
            vector2Event.Invoke(target);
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
            velocity = Vector2.zero;
        }

        void Update()
        {
            if ((current - target).sqrMagnitude < Binder.SqrEpsilon)
            {
                vector2Event.Invoke(target);
                enabled = false;
                return;
            }

            // Mathf.Infinity removes any speed cap, so only smoothTime governs the ease; the frame
            // time is passed explicitly as Time.deltaTime.
            current = Vector2.SmoothDamp(current, target, ref velocity, smoothTime, Mathf.Infinity, Time.deltaTime);
            vector2Event.Invoke(current);
        }

    }
}
