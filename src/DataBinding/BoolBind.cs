/*
 * Sends the bound bool to a BoolEvent, flipped when invert is set, once at Init and again on every
 * change.
 */
using UnityEngine;

namespace DataBinding
{
    public sealed class BoolBind : BindView<bool>
    {
        [SerializeField]
        bool invert;
        [SerializeField]
        BoolEvent boolEvent;

        public override void Init(IBindable source)
        {
            base.Init(source);

            Set(binding.Get());
        }

        protected override void OnDataChanged(bool value)
        {
            Set(value);
        }

        void Set(bool value)
        {
            boolEvent.Invoke(invert ? !value : value);
        }
    }
}
