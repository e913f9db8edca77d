/*
 * Stores named values in an object dictionary and notifies per-name bindings when they are set.
 * Bind works before a name has a value, but that binding's Get throws KeyNotFoundException until
 * Set stores one, so values must be set before views call Init. PropertyAccessor turns a reflected
 * property into typed delegates for Binder.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DataBinding
{
    public class DataService : IDataService, IBindable
    {
        readonly Dictionary<string, object> data = new Dictionary<string, object>();
        readonly Dictionary<string, IBinding> binds = new Dictionary<string, IBinding>();
        readonly List<BindableInfo> info = new List<BindableInfo>();

        public T Get<T>(string name)
        {
            // This is an unboxing cast. A stored value of another type throws
            // InvalidCastException, and a stored null read as a value type throws
            // NullReferenceException.
            return (T)data[name];
        }

        public void Set<T>(string name, T value)
        {
            Set(name, value, true);
        }

        public IBinding<T> Bind<T>(string name)
        {
            if (binds.TryGetValue(name, out var binding))
            {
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
            // Adds the name if it is new, so Set also creates names.
            data[name] = value;
            if (!notify) return;

            NotifyChanged(value, name);
        }

        /// <summary>
        /// Reuses one list, so a result from an earlier call changes on the next call. A null value
        /// is listed with a null type.
        /// </summary>
        public IEnumerable<BindableInfo> GetBindableInfo()
        {
            info.Clear();
            foreach (var kvp in data)
            {
                info.Add(new BindableInfo()
                {
                    name = kvp.Key,
                    type = kvp.Value?.GetType()
                });
            }
            return info;
        }

        public void NotifyChanged<T>(T value, string name)
        {
            // Names with no binding are ignored; a T that differs from the one used in Bind throws
            // InvalidCastException.
            if (binds.TryGetValue(name, out var binding))
            {
                ((Binding<T>)binding).Notify(value);
            }
        }
    }

    /// <summary>
    /// Wraps one property of one target in delegates bound to that instance, built once so each Get
    /// or Set is a plain delegate call.
    /// </summary>
    public class PropertyAccessor
    {
        readonly System.Delegate setter;
        readonly System.Delegate getter;

        public PropertyAccessor(object target, System.Reflection.PropertyInfo propertyInfo)
        {
            Info = new BindableInfo()
            {
                name = propertyInfo.Name,
                type = propertyInfo.PropertyType
            };

            // CanRead on the property is not enough, because CacheGetter may still return null; in
            // that case this accessor's CanRead also reports false.
            this.getter = propertyInfo.CanRead ? CacheGetter(target, propertyInfo) : null;
            this.setter = propertyInfo.CanWrite ? CacheSetter(target, propertyInfo) : null;
        }

        public BindableInfo Info { get; private set; }

        public bool CanRead => getter != null;
        public bool CanWrite => setter != null;

        private static System.Delegate CacheGetter(object target, System.Reflection.PropertyInfo propertyInfo)
        {
            // GetGetMethod with no arguments returns only a public accessor. A property with a
            // non-public getter therefore ends up unreadable, and Get throws
            // InvalidOperationException.
            System.Reflection.MethodInfo get_method = propertyInfo.GetGetMethod();
            if (get_method == null) return null;

            // Builds Func of the property type, for example Func<float> for a float property,
            // which Get<T> later casts back.
            var delegate_type = System.Linq.Expressions.Expression.GetFuncType(propertyInfo.PropertyType);
            return System.Delegate.CreateDelegate(delegate_type, target, get_method);
        }

        private static System.Delegate CacheSetter(object target, System.Reflection.PropertyInfo propertyInfo)
        {
            System.Reflection.MethodInfo set_method = propertyInfo.GetSetMethod();
            if (set_method == null) return null;

            var delegate_type = System.Linq.Expressions.Expression.GetActionType(propertyInfo.PropertyType);
            return System.Delegate.CreateDelegate(delegate_type, target, set_method);
        }

        public T Get<T>()
        {
            if (!CanRead) throw new System.InvalidOperationException("Property is not readable");
            // T must match the delegate type; for example, Get<int> on a float property throws
            // InvalidCastException.
            return ((System.Func<T>)getter)();
        }

        public void Set<T>(T value)
        {
            if (!CanWrite) throw new System.InvalidOperationException("Property is not writable");
            ((System.Action<T>)setter)(value);
        }
    }
}
