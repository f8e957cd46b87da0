/*
 * Contract for objects that report a distance for conveyor connections.
 */
namespace ZenleVia.PlanetFactory
{
    public interface IConveyorConnectable
    {
        float ConveyorConnectDistance { get; }
    }
}
