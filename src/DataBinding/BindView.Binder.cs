/*
 * Exposes an object's instance properties as named, bindable values by building one reflection
 * accessor per property name in the constructor. Get and Set go straight through those accessors.
 * Bind hands out one cached Binding per name whose setter routes back into Set, so a write through
 * either path notifies that binding's listeners. Destroy drops all listeners and accessors, after
 * which any lookup by name throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace DataBinding
{
    public sealed class Binder : IDataService
    {
        public const BindingFlags BINDING_FLAGS = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        bool destroyed;

        readonly Dictionary<string, IBinding> binds = new Dictionary<string, IBinding>();
        readonly Dictionary<string, PropertyAccessor> accessors = new Dictionary<string, PropertyAccessor>();

        public static readonly float SqrEpsilon = Mathf.Epsilon * Mathf.Epsilon;

        public Binder(object instance)
        {
            var props = instance.GetType().GetProperties(BINDING_FLAGS);
            for (var i = 0; i < props.Length; ++i)
            {
                var prop = props[i];
                // Indexers are skipped because an accessor supports only a parameterless get and
                // set.
                if (prop.GetIndexParameters().Length > 0) continue;

                // Ignore properties marked with NonBindableAttribute
                var nonBindableAttribute = prop.GetCustomAttributes(true).FirstOrDefault(o => o.GetType() == typeof(NonBindableAttribute));
                // Matches the attribute's exact type, so a subclass of NonBindableAttribute does
                // not exclude a property.
                if (nonBindableAttribute != null) continue;

                // Add throws ArgumentException if reflection returns two properties with the same
                // name.
                accessors.Add(prop.Name, new PropertyAccessor(instance, prop));
            }
        }

        public T Get<T>(string name)
        {
            return accessors[name].Get<T>();
        }

        public void Set<T>(string name, T value)
        {
            Set(name, value, true);
        }

        public IBinding<T> Bind<T>(string name)
        {
            if (binds.TryGetValue(name, out var binding))
            {
                // Each name has only one binding; asking for it again with a different T throws
                // InvalidCastException.
                return (Binding<T>)binding;
            }

            var newBinding = new Binding<T>(name,
                (value, notify) => Set(name, value, notify),
                () => Get<T>(name)
            );

            binds.Add(name, newBinding);
            return newBinding;
        }

        void Set<T>(string name, T value, bool notify)
        {
            // An unknown or excluded name throws KeyNotFoundException. The value is written before
            // listeners run, so a listener that calls Get sees the new value.
            accessors[name].Set(value);
            if (!notify) return;

            NotifyChanged(value, name);
        }

        /// <summary>
        /// Public so the owner can announce a change it made to a property directly; names with no
        /// binding are ignored.
        /// </summary>
        public void NotifyChanged<T>(T value, string name)
        {
            if (binds.TryGetValue(name, out var binding))
            {
                ((Binding<T>)binding).Notify(value);
            }
        }

        public void Destroy()
        {
            destroyed = true;
            foreach (var bind in binds)
            {
                bind.Value.RemoveAllListeners();
            }
            binds.Clear();
            accessors.Clear();
        }
    }

    /// <summary>
    /// A thin wrapper over the owner's closures. Listeners are combined into one multicast
    /// delegate, and Notify is called only by the owning service.
    /// </summary>
    internal sealed class Binding<T> : IBinding<T>
    {
        readonly Action<T, bool> setter;
        readonly Func<T> getter;

        Action<T> changeHandler;

        public Binding(string name, Action<T, bool> setter, Func<T> getter)
        {
            Name = name;
            this.setter = setter;
            this.getter = getter;
        }

        public string Name { get; private set; }

        public T Get()
        {
            return getter();
        }

        public void Set(T value, bool notify)
        {
            setter(value, notify);
        }

        public void AddListener(Action<T> handler)
        {
            changeHandler += handler;
        }

        public void RemoveListener(Action<T> handler)
        {
            changeHandler -= handler;
        }

        public void RemoveAllListeners()
        {
            changeHandler = null;
        }

        internal void Notify(T value)
        {
            changeHandler?.Invoke(value);
        }
    }
}
