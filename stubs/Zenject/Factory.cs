// Stand-in for Zenject's factories (BindFactory, FromComponentInNewPrefab, Factory<TParam, TValue>.Create): instantiates a prefab and injects it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    /// <summary>
    /// BindFactory creates the factory, and FromComponentInNewPrefab sets its create delegate.
    /// Create clones the prefab while it is inactive and injects every MonoBehaviour in the clone.
    /// Only the first TValue receives the argument, and the clone then takes the prefab's own
    /// active flag.
    /// </summary>
    public class Factory<TParam, TValue>
    {
        internal Func<TParam, TValue> create;

        public TValue Create(TParam param)
        {
            if (create == null)
            {
                throw new ZenjectException($"{GetType().Name} has no construction method (FromComponentInNewPrefab) bound.");
            }
            return create(param);
        }
    }

    public class FactoryBinder<TParam, TValue, TFactory> where TFactory : Factory<TParam, TValue>
    {
        readonly DiContainer container;
        readonly TFactory factory;

        internal FactoryBinder(DiContainer container, TFactory factory)
        {
            this.container = container;
            this.factory = factory;
        }

        // The clone is made inactive, injected (the factory argument goes to TValue's [Inject] members),
        // then activated, so its Awake sees the injected values, as in Zenject.
        public void FromComponentInNewPrefab(Object prefab)
        {
            factory.create = param =>
            {
                var source = prefab as GameObject ?? (prefab as Component)?.gameObject;
                if (source == null)
                {
                    throw new ZenjectException($"{typeof(TFactory).Name}: the prefab is missing.");
                }
                bool active = source.activeSelf;
                source.SetActive(false);
                GameObject clone;
                try
                {
                    clone = Object.Instantiate(source);
                }
                finally
                {
                    source.SetActive(active);
                }
                var behaviours = clone.GetComponentsInChildren<MonoBehaviour>(true);
                var result = behaviours.OfType<TValue>().FirstOrDefault();
                if (result == null)
                {
                    throw new ZenjectException($"The prefab '{source.name}' has no {typeof(TValue).Name}.");
                }
                var args = new List<(Type, object)> { (typeof(TParam), param) };
                foreach (var behaviour in behaviours)
                {
                    container.Inject(behaviour, ReferenceEquals(behaviour, result) ? args : null);
                }
                clone.SetActive(active);
                return result;
            };
        }
    }
}
