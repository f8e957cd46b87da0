/*
 * Tile feature that records which item a resource yields and a richness value, both set in the
 * inspector and exposed read-only.
 */
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    using ZenleVia.PlanetFactory.Databases;

    public class ResourceFeature : TileFeature
    {
        #region Accessors

        public ItemDefinition ResourceItem => resourceType;

        public float Richness => richness;

        #endregion

        [SerializeField] private ItemDefinition resourceType;
        [SerializeField] private float richness = 1f;
    }
}
