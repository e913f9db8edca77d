/*
 * Sends bound Euler angles to a QuaternionEvent as a rotation, either at once or eased over
 * smoothTime. With a positive smoothTime, a change enables the component. Update then steps each
 * axis with SmoothDampAngle and sends Quaternion.Euler of the eased angles. It stops once the
 * squared distance to the target falls under Binder.SqrEpsilon, sending the exact target and
 * disabling itself.
 */
using UnityEngine;

namespace DataBinding
{
    [System.Serializable]
    public sealed class EulerBind : BindView<Vector3>
    {
        [SerializeField]
        float smoothTime;
        [SerializeField]
        QuaternionEvent quaternionEvent;

        Vector3 current;
        Vector3 target;
        Vector3 velocity;

        public override void Init(IBindable source)
        {
            base.Init(source);

            // Holds and sends the bound angles, so an enabled view does not ease them toward zero.
            current = binding.Get();
            target = current;
            quaternionEvent.Invoke(Quaternion.Euler(current));
        }

        protected override void OnDataChanged(Vector3 value)
        {
            target = value;

            if (smoothTime > Mathf.Epsilon)
            {
                enabled = true;
                return;
            }

            enabled = false;
            current = target;
            quaternionEvent.Invoke(Quaternion.Euler(value));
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
            velocity = Vector3.zero;
        }

        void Update()
        {
            if ((current - target).sqrMagnitude < Binder.SqrEpsilon)
            {
                quaternionEvent.Invoke(Quaternion.Euler(target));
                enabled = false;
                return;
            }

            // SmoothDampAngle takes the shorter way round; for example, from 350 to 10 degrees it
            // turns 20 degrees instead of 340.
            current.x = Mathf.SmoothDampAngle(current.x, target.x, ref velocity.x, smoothTime);
            current.y = Mathf.SmoothDampAngle(current.y, target.y, ref velocity.y, smoothTime);
            current.z = Mathf.SmoothDampAngle(current.z, target.z, ref velocity.z, smoothTime);
            quaternionEvent.Invoke(Quaternion.Euler(current));
        }
    }
}
