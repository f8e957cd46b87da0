/*
 * Asset that wraps one TileContentData as the value a sub-database collects. FormerlySerializedAs
 * lets data serialized under the name structureData load into this field.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "new StructureDefinition", menuName = "PlanetFactory/Definitions/StructureDefinition")]
    public class TileContentDefinition : DatabaseValueWrapper<TileContentData>
    {
        [UnityEngine.Serialization.FormerlySerializedAs("structureData")]
        [SerializeField] protected TileContentData tileContentData;
        public override TileContentData Value => tileContentData;
    }
}
