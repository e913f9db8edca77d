/*
 * Typed wrapper that passes a Type, limited by the T constraint, to the SerializableType base
 * constructor.
 */
using System;
using UnityEngine;

namespace DataBinding
{
    [Serializable]
    public class SerializableType<T> : SerializableType
        where T : Type

    {
        public SerializableType(T type) : base(type) { }
    }
}
