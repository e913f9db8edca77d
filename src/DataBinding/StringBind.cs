/*
 * Puts the bound string through format and sends it to a StringEvent once at Init and on every
 * change; a null string formats as empty.
 */
using UnityEngine;

namespace DataBinding
{
    public sealed class StringBind : BindView<string>
    {
        [SerializeField]
        StringEvent stringEvent;
        [SerializeField]
        string format = "{0}";

        public override void Init(IBindable source)
        {
            base.Init(source);
          
            stringEvent.Invoke(string.Format(format, binding.Get()));
        }

        protected override void OnDataChanged(string value)
        {
            stringEvent.Invoke(string.Format(format, value));
        }
    }
}
