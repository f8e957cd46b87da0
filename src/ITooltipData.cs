/*
 * Content a tooltip shows: a title, a description and any number of detail lines.
 */
using System.Collections.Generic;

namespace ZenleVia.PlanetFactory
{
    public interface ITooltipData
    {
        string Title { get; }
        string Description { get; }
        IEnumerable<string> Details { get; }
    }
}
