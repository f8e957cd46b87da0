// Replacement for the maker's library attribute ZenleVia.UnityUtils.Common.Attributes.ReadOnlyFieldAttribute, written from the callers in src/.
using UnityEngine;

namespace ZenleVia.UnityUtils.Common.Attributes
{
    /// <summary>
    /// Inspector hint: shows the field without letting it be edited. No effect at run time.
    /// </summary>
    public class ReadOnlyFieldAttribute : PropertyAttribute
    {
    }
}
