// Replacement for the maker's library attribute ZenleVia.UnityUtils.Common.Attributes.InfoBoxAttribute, written from the callers in src/.
using UnityEngine;

namespace ZenleVia.UnityUtils.Common.Attributes
{
    /// <summary>
    /// Inspector hint: shows a note above the field. No effect at run time.
    /// </summary>
    public class InfoBoxAttribute : PropertyAttribute
    {
        public enum MessageSeverity { Info, Warning, Error }

        public string Text { get; }
        public MessageSeverity Severity { get; }

        public InfoBoxAttribute(string text, MessageSeverity severity = MessageSeverity.Info)
        {
            Text = text;
            Severity = severity;
        }
    }
}
