/*
 * Turns the bound bool into text. invert only chooses which format is used; the value put into {0}
 * is the unflipped bound value, so with invert on, true goes into falseFormat as "True".
 */
using UnityEngine;

namespace DataBinding
{
    public sealed class FormattedBool : BindView<bool>
    {
        [SerializeField]
        bool invert;
        [SerializeField]
        StringEvent stringEvent;
        [SerializeField]
        string trueFormat = "{0}";
        [SerializeField]
        string falseFormat = "{0}";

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
            var useTrueFormat = invert ? !value : value;
            stringEvent.Invoke(string.Format(useTrueFormat ? trueFormat : falseFormat, value));
        }
    }
}
