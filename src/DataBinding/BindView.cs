/*
 * Base components that subscribe to one or two named values of an IBindable. Init looks up each
 * binding by the name set in the inspector and registers the abstract change handlers. Handlers
 * fire only on later changes, so the shown subclasses push the current value themselves after
 * base.Init.
 */
using UnityEngine;

namespace DataBinding
{
    public abstract class BindView : MonoBehaviour, IBindView
    {
        public abstract void Init(IBindable source);
    }

    // NOTE: Bindable objects with the same id bound to the same thing 
    //       will block other bindings to that object, there is no
    //       notification or support for multiple binds to the same id.
    public abstract class BindView<T> : BindView, IBindView
    {
        [SerializeField]
        protected BindingId bindingId;

        protected IBinding<T> binding;

        protected abstract void OnDataChanged(T value);

        public IBinding<T> Binding => binding;

        public override void Init(IBindable source)
        {
            if (binding != null)
            {
                // Clears every listener on the previous binding. Because the source returns one
                // binding per name, this includes listeners added by other views that share the
                // name.
                binding.RemoveAllListeners();
            }

            binding = source.Bind<T>(bindingId.Name);
            binding.AddListener(OnDataChanged);
        }
    }

    public abstract class BindView<TypeA, TypeB> : MonoBehaviour, IBindView
    {
        [SerializeField]
        protected BindingId bindingIdA;
        [SerializeField]
        protected BindingId bindingIdB;

        protected IBinding<TypeA> bindingA;
        protected IBinding<TypeB> bindingB;

        protected abstract void OnDataAChanged(TypeA value);

        protected abstract void OnDataBChanged(TypeB value);

        public IBinding<TypeA> BindingA => bindingA;
        public IBinding<TypeB> BindingB => bindingB;

        public virtual void Init(IBindable source)
        {
            bindingA = source.Bind<TypeA>(bindingIdA.Name);
            bindingB = source.Bind<TypeB>(bindingIdB.Name);
            bindingA.AddListener(OnDataAChanged);
            bindingB.AddListener(OnDataBChanged);
        }
    }
}
