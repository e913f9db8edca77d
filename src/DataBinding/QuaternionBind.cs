/*
 * Sends a bound Quaternion to a QuaternionEvent, easing in Euler-angle space. The rotation is
 * stored as its eulerAngles, and each axis eases with SmoothDampAngle over smoothTime.
 * Quaternion.Euler rebuilds the rotation every frame until the squared angle distance falls under
 * Binder.SqrEpsilon.
 */
using UnityEngine;

namespace DataBinding
{
    [System.Serializable]
    public sealed class QuaternionBind : BindView<Quaternion>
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

            current = binding.Get().eulerAngles;
            target = current;
            quaternionEvent.Invoke(Quaternion.Euler(current));
        }

        protected override void OnDataChanged(Quaternion value)
        {
            // eulerAngles gives each axis in the 0 to 360 degree range, so easing works on those
            // angles rather than on the quaternion's components.
            target = value.eulerAngles;

            if (smoothTime > Mathf.Epsilon)
            {
                enabled = true;
                return;
            }

            enabled = false;
            current = target;
            // The immediate path sends the given quaternion unchanged instead of rebuilding it
            // from the stored angles.
            quaternionEvent.Invoke(value);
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

            current.x = Mathf.SmoothDampAngle(current.x, target.x, ref velocity.x, smoothTime);
            current.y = Mathf.SmoothDampAngle(current.y, target.y, ref velocity.y, smoothTime);
            current.z = Mathf.SmoothDampAngle(current.z, target.z, ref velocity.z, smoothTime);
            quaternionEvent.Invoke(Quaternion.Euler(current));
        }
    }
}
