/*
 * Asset that groups tile content definitions; its behaviour comes entirely from the generic
 * SubDatabase base, and TileContentDatabase loads these assets by addressable reference.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "StructureSubDatabase", menuName = "PlanetFactory/Databases/Structures/StructureSubDatabase")]
    public class TileContentSubdatabase : SubDatabase<TileContentData, TileContentDefinition>
    {
        
    }
}
