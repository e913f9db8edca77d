using System;
using UnityEngine;

namespace DataBinding
{
    /// <summary>
    /// Filled in the inspector; only Name is read by the bind views.
    /// </summary>
    [Serializable]
    public class BindingId
    {
        [SerializeField]
        string name;
        [SerializeField]
        string typeName;
        [SerializeField]
        string bindableTypeName;
        [SerializeField]
        bool isExplicit;

        public string Name => name;
        public string TypeName => typeName;
        public string BindableTypeName => bindableTypeName;
        public bool IsExplicit => isExplicit;
    }
}
