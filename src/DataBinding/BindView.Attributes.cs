/*
 * Marks a property that Binder leaves out of its accessors; AllowPrivateAccess comes from the
 * constructor argument and is false by default.
 */
using System;

namespace DataBinding
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NonBindableAttribute : Attribute
    {
        public NonBindableAttribute()
        {
            AllowPrivateAccess = false;
        }

        public NonBindableAttribute(bool allowPrivateAccess)
        {
            AllowPrivateAccess = allowPrivateAccess;
        }

        public bool AllowPrivateAccess { get; private set; }
    }
}
