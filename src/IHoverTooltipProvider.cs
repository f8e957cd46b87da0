/*
 * Lets an object supply tooltip data, meaning a title, a description and detail lines.
 */
namespace ZenleVia.PlanetFactory
{
    public interface IHoverTooltipProvider
    {
        ITooltipData TooltipData { get; }
    }
}
