using ZenleVia.UnityUtils.Common.Attributes;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Asset wrapper that exposes one ItemData to the database.
    /// </summary>
    [CreateAssetMenu(fileName = "new ItemDefinition", menuName = "PlanetFactory/Definitions/ItemDefinition")]
    public class ItemDefinition : DatabaseValueWrapper<ItemData>
    {
        [InlineInspector, SerializeField] protected ItemData itemData;
        public override ItemData Value => itemData;
    }
}
