using Unity.Netcode;
using UnityEngine;
using ZenleVia.PlanetFactory.Databases;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Represents a factory that acts similar to a crafting manufacturer, creating items
    /// out of other items at a limited rate.
    /// </summary>
    public abstract class Factory : ProductionStructure
    {
    }
}
