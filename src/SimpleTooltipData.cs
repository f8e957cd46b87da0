/*
 * Immutable tooltip payload of title, description and detail lines; a null details argument
 * becomes an empty list, so Details is never null.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public readonly struct SimpleTooltipData : ITooltipData
    {
        public string Title { get; }
        public string Description { get; }
        public IEnumerable<string> Details { get; }

        public SimpleTooltipData(string title, string description, IEnumerable<string> details = null)
        {
            Title = title;
            Description = description;
            Details = details ?? new List<string>();
        }
    }
}
