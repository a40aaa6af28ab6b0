/*
 * Parameter attribute holding the name of another property in AffectsProperty; a single parameter
 * may carry several of them.
 */
using System;

namespace MvvmPearls.Metadata
{
    [AttributeUsage( AttributeTargets.Parameter, AllowMultiple=true )]
    public sealed class AffectsOtherPropertyAttribute : Attribute
    {
        public AffectsOtherPropertyAttribute(string otherPropertyName)
        {
            AffectsProperty = otherPropertyName;
        }

        public string AffectsProperty { get; private set; }
    }
}
