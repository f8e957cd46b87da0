// Replacement for the maker's library attribute ZenleVia.UnityUtils.Common.Attributes.TypeSelectorAttribute, written from the callers in src/.
using System;
using UnityEngine;

namespace ZenleVia.UnityUtils.Common.Attributes
{
    /// <summary>
    /// Inspector hint for a string field holding the assembly-qualified name of a subclass of BaseType.
    /// No effect at run time.
    /// </summary>
    public class TypeSelectorAttribute : PropertyAttribute
    {
        public Type BaseType { get; }
        public bool IncludeBaseType { get; }

        public TypeSelectorAttribute(Type baseType, bool includeBaseType)
        {
            BaseType = baseType;
            IncludeBaseType = includeBaseType;
        }
    }
}
