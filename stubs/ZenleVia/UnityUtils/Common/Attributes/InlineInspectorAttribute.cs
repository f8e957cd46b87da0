// Replacement for the maker's library attribute ZenleVia.UnityUtils.Common.Attributes.InlineInspectorAttribute, written from the callers in src/.
using UnityEngine;

namespace ZenleVia.UnityUtils.Common.Attributes
{
    /// <summary>
    /// Inspector hint: draws the referenced object's fields inline. No effect at run time.
    /// </summary>
    public class InlineInspectorAttribute : PropertyAttribute
    {
    }
}
