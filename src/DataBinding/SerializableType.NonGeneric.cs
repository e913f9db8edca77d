using System;
using UnityEngine;

namespace DataBinding
{
    /// <summary>
    /// Keeps a type as its assembly-qualified name, a form Unity can serialize.
    /// </summary>
    [Serializable]
    public class SerializableType
    {
        [SerializeField]
        private string assemblyQualifiedName;

        public SerializableType(Type type)
        {
            assemblyQualifiedName = type.AssemblyQualifiedName;
        }
    }
}
