// Replacement for the maker's library type ZenleVia.Logging.DLogCategory, written from the callers in src/.
using UnityEngine;

namespace ZenleVia.Logging
{
    /// <summary>
    /// A named log category; DLogger prefixes each line with "[Name]".
    /// </summary>
    public class DLogCategory
    {
        public string Name { get; }

        public DLogCategory(string name, Color color)
        {
            Name = name;
        }
    }
}
