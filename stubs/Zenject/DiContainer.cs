// Stand-in for Zenject (dependency injection): a small real container with [Inject] fields, properties and methods, constructor injection, binders and AsSingle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    /// <summary>
    /// Bindings are kept per contract type and resolved on demand: Get returns a stored value,
    /// calls the binding's provider, or builds the concrete type through a constructor and then
    /// fills its [Inject] members, each of which resolves in turn. A contract with no binding here
    /// is looked up in the parent container. Objects queued with QueueForInject are injected in the
    /// order InjectPending receives them, unless a provider hands one out first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class InjectAttribute : Attribute { }

    public interface IInitializable
    {
        void Initialize();
    }

    public class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
    }

    // One Bind<...>() call: how the value is made and whether it is shared.
    internal sealed class Binding
    {
        public Type Concrete;
        public Func<object> Provider;   // FromInstance / FromComponentInHierarchy / FromResolve / a factory; null: the container constructs Concrete
        public bool Single;
        public DiContainer Container;
        public bool HasValue;
        public object Value;
    }

    public class DiContainer
    {
        readonly DiContainer parent;
        readonly Dictionary<Type, List<Binding>> bindings = new Dictionary<Type, List<Binding>>();
        // AsSingle shares one constructed instance per concrete type, whichever contract asks for it.
        readonly Dictionary<Type, object> singletons = new Dictionary<Type, object>();
        // Scene objects waiting for injection; one resolved before its turn is injected first.
        readonly HashSet<object> pending = new HashSet<object>();
        static readonly Dictionary<Type, MemberInfo[]> injectMembers = new Dictionary<Type, MemberInfo[]>();

        public DiContainer(DiContainer parent = null)
        {
            this.parent = parent;
        }

        public ConcreteBinder<TContract> Bind<TContract>()
        {
            var binding = new Binding { Concrete = typeof(TContract), Container = this };
            AddBinding(typeof(TContract), binding);
            return new ConcreteBinder<TContract>(binding);
        }

        public FactoryBinder<TParam, TValue, TFactory> BindFactory<TParam, TValue, TFactory>()
            where TFactory : Factory<TParam, TValue>, new()
        {
            var factory = new TFactory();
            AddBinding(typeof(TFactory), new Binding { Concrete = typeof(TFactory), Provider = () => factory, Single = true });
            return new FactoryBinder<TParam, TValue, TFactory>(this, factory);
        }

        void AddBinding(Type contract, Binding binding)
        {
            if (!bindings.TryGetValue(contract, out var list))
            {
                bindings[contract] = list = new List<Binding>();
            }
            list.Add(binding);
        }

        public object Resolve(Type contract)
        {
            if (TryResolve(contract, out var value))
            {
                return value;
            }
            throw new ZenjectException($"Unable to resolve '{contract.Name}': nothing is bound to it.");
        }

        bool TryResolve(Type contract, out object value)
        {
            if (bindings.TryGetValue(contract, out var list))
            {
                if (list.Count > 1)
                {
                    throw new ZenjectException($"Found multiple matches for '{contract.Name}' when one was expected.");
                }
                value = Get(list[0]);
                return true;
            }
            if (parent != null)
            {
                return parent.TryResolve(contract, out value);
            }
            value = contract == typeof(DiContainer) ? this : null;
            return value != null;
        }

        // Every value bound to the contract in this container only (as Zenject's kernel collects IInitializable).
        public List<T> ResolveAllLocal<T>()
        {
            return bindings.TryGetValue(typeof(T), out var list) ? list.Select(b => (T)Get(b)).ToList() : new List<T>();
        }

        object Get(Binding binding)
        {
            if (binding.HasValue)
            {
                return binding.Value;
            }
            object value;
            if (binding.Provider != null)
            {
                value = binding.Provider();
                if (binding.Single)
                {
                    binding.HasValue = true;
                    binding.Value = value;
                }
                if (pending.Remove(value))
                {
                    Inject(value);
                }
                return value;
            }
            if (binding.Single && singletons.TryGetValue(binding.Concrete, out value))
            {
                return value;
            }
            // Stored before its fields are injected, so a field cycle resolves to this same instance.
            value = Construct(binding.Concrete);
            if (binding.Single)
            {
                singletons[binding.Concrete] = value;
            }
            Inject(value);
            return value;
        }

        object Construct(Type type)
        {
            if (typeof(Component).IsAssignableFrom(type))
            {
                throw new ZenjectException($"'{type.Name}' is a component: bind it from an instance or the hierarchy.");
            }
            var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var ctor = ctors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute)))
                       ?? ctors.Where(c => c.IsPublic).OrderBy(c => c.GetParameters().Length).FirstOrDefault()
                       ?? throw new ZenjectException($"'{type.Name}' has no constructor to call.");
            return ctor.Invoke(ctor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        internal void QueueForInject(IEnumerable<object> objects)
        {
            foreach (var o in objects)
            {
                pending.Add(o);
            }
        }

        // Injects what is still queued, in order; objects already injected through a resolve are skipped.
        internal void InjectPending(IEnumerable<object> order)
        {
            foreach (var o in order)
            {
                if (pending.Remove(o))
                {
                    Inject(o);
                }
            }
        }

        public void Inject(object target) => Inject(target, null);

        // Fields and properties first, then [Inject] methods, base classes before derived ones.
        // Extra arguments (from a factory) are used first, matched by type.
        public void Inject(object target, IList<(Type type, object value)> extraArgs)
        {
            var args = extraArgs == null ? new List<(Type, object)>() : new List<(Type, object)>(extraArgs);
            foreach (var member in GetInjectMembers(target.GetType()))
            {
                switch (member)
                {
                    case FieldInfo f:
                        f.SetValue(target, ResolveArg(f.FieldType, args));
                        break;
                    case PropertyInfo p:
                        p.SetValue(target, ResolveArg(p.PropertyType, args));
                        break;
                    case MethodInfo m:
                        var values = m.GetParameters().Select(x => ResolveArg(x.ParameterType, args)).ToArray();
                        try
                        {
                            m.Invoke(target, values);
                        }
                        catch (TargetInvocationException e)
                        {
                            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        }
                        break;
                }
            }
        }

        object ResolveArg(Type type, List<(Type type, object value)> args)
        {
            int i = args.FindIndex(a => type.IsAssignableFrom(a.type));
            if (i < 0)
            {
                return Resolve(type);
            }
            var value = args[i].value;
            args.RemoveAt(i);
            return value;
        }

        static MemberInfo[] GetInjectMembers(Type type)
        {
            if (injectMembers.TryGetValue(type, out var members))
            {
                return members;
            }
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            IEnumerable<MemberInfo> Marked(Func<Type, MemberInfo[]> get) =>
                chain.SelectMany(t => get(t).Where(m => m.IsDefined(typeof(InjectAttribute))).OrderBy(m => m.MetadataToken));
            members = Marked(t => t.GetFields(flags))
                .Concat(Marked(t => t.GetProperties(flags)))
                .Concat(Marked(t => t.GetMethods(flags)))
                .ToArray();
            injectMembers[type] = members;
            return members;
        }

        // Scene (or project) search for FromComponentInHierarchy: the first match, inactive objects only when asked.
        internal static object FindInHierarchy(Type type, GameObject root, bool includeInactive)
        {
            Array found = root != null
                ? (Array)typeof(GameObject).GetMethods().First(m => m.Name == nameof(GameObject.GetComponentsInChildren) && m.IsGenericMethod && m.GetParameters().Length == 1)
                    .MakeGenericMethod(type).Invoke(root, new object[] { includeInactive })
                : (Array)typeof(Object).GetMethods().First(m => m.Name == nameof(Object.FindObjectsOfType) && m.IsGenericMethod && m.GetParameters().Length == 1)
                    .MakeGenericMethod(type).Invoke(null, new object[] { includeInactive });
            if (found.Length == 0)
            {
                throw new ZenjectException($"Unable to find a '{type.Name}' in the hierarchy{(includeInactive ? "" : " among active objects")}.");
            }
            return found.GetValue(0);
        }
    }

    public class ConcreteBinder<TContract> : FromBinder<TContract>
    {
        internal ConcreteBinder(Binding binding) : base(binding) { }

        public FromBinder<TContract> ToSelf() => this;

        public FromBinder<TConcrete> To<TConcrete>() where TConcrete : TContract
        {
            binding.Concrete = typeof(TConcrete);
            return new FromBinder<TConcrete>(binding);
        }
    }

    public class FromBinder<T>
    {
        internal readonly Binding binding;

        internal FromBinder(Binding binding)
        {
            this.binding = binding;
        }

        public FromBinder<T> FromInstance(T instance)
        {
            binding.Provider = () => instance;
            return this;
        }

        public FromBinder<T> FromComponentInHierarchy(GameObject gameObject = null, bool includeInactive = true)
        {
            var type = binding.Concrete;
            binding.Provider = () => DiContainer.FindInHierarchy(type, gameObject, includeInactive);
            return this;
        }

        // The value bound to the concrete type, as another binding gives it.
        public void FromResolve()
        {
            var type = binding.Concrete;
            binding.Provider = () => binding.Container.Resolve(type);
        }

        /// <summary>
        /// AsSingle and FromResolve return nothing in this stub, so no further binder call such as
        /// NonLazy can follow; Zenject's versions return a binder for chaining.
        /// </summary>
        public void AsSingle()
        {
            binding.Single = true;
        }
    }
}
