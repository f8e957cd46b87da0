using ZenleVia.UnityUtils.Common.Attributes;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Asset wrapper that exposes one ItemData to the database.
    /// </summary>
    public partial class ItemDefinition : DatabaseValueWrapper<ItemData>
    {
    }
}
