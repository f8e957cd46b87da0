/*
 * Places resource features on a planet, on the server only, from serialized configs. Each config's
 * count is split into clusters. For each cluster, up to 50 random origin tiles of the config's
 * biome are tried, and a connected patch is grown from the origin by random frontier expansion.
 * Each patch tile must match the biome, be able to hold the prefab and meet the location rule. The
 * work starts one frame after GenerateComponent returns, so it runs after the
 * PostGenerateComponent pass.
 */
using System;
using System.Linq;
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class PlanetResourceGenerator : RuntimePlanetComponentBase
    {
        [Serializable]
        public struct ResourceConfig
        {
            public enum ResourceLocation
            {
                Anywhere,
                Inland,
                Edge,
            }

            public TileContentDefinition FeatureDefinition;
            public BiomeDefinition Biome;
            public int count;
            public int clusterSize;
            public ResourceLocation resourceLocation;

            /// <summary>
            /// Null when FeatureDefinition has no value; GenerateResources skips such a config with
            /// a warning.
            /// </summary>
            public readonly NetworkTileContentBase Prefab => FeatureDefinition.Value?.Prefab;
        }

        private readonly ResourceConfig[] resourceConfigs;

        private NetworkPlanet planet;
        private HexSphere.HexSphere hexSphere;

        public PlanetResourceGenerator(ResourceConfig[] resourceConfigs)
        {
            this.resourceConfigs = resourceConfigs;
        }
        
        public override void InitializeComponent(NetworkPlanet planet)
        {
            this.planet = planet;
            hexSphere = planet.HexSphere;
        }

        public override void GenerateComponent(System.Random rng, bool isServer)
        {
            // Clients place nothing here; only the server instantiates resource content.
            if (!isServer)
                return;
            GenerateResources(rng);
        }

        private async void GenerateResources(System.Random rng)
        {
            // Defers the loop to the next frame. Because the method is async void,
            // GenerateComponent cannot wait for it.
            await Awaitable.NextFrameAsync();
            foreach (var config in resourceConfigs)
            {
                if (config.Prefab == null)
                {
                    DLogger.LogWarning($"Resource {config.FeatureDefinition} has no prefab assigned. Skipping.");
                    continue;
                }

                int resourcesPlaced = 0;
                // For example, count 10 with clusterSize 4 gives CeilToInt(2.5) = 3 clusters, of
                // 4, 4 and 2 tiles.
                int clusters =
                    Mathf.CeilToInt((float)config.count / config.clusterSize);

                for (int c = 0; c < clusters; c++)
                {
                    int remaining = config.count - resourcesPlaced;
                    int clusterCount = Mathf.Min(config.clusterSize, remaining);

                    HexTile[] tiles = null;

                    // Try several random origin candidates
                    for (int attempt = 0; attempt < 50; attempt++)
                    {
                        var sourceTile = hexSphere.GetRandomTileOfBiome(config.Biome, rng);

                        if (sourceTile == null)
                            continue;

                        if (TrySelectTiles(clusterCount, sourceTile, config, rng, out tiles))
                            break;
                    }

                    // A cluster with no patch after 50 attempts is dropped, not retried. With
                    // count 10 and size 4, if the first cluster fails, the next two place 4 each,
                    // for a total of 8.
                    if (tiles == null || tiles.Length == 0)
                        continue;

                    GenerateCluster(tiles, config, rng);
                    resourcesPlaced += tiles.Length;
                }
            }
        }
        
        /// <summary>
        /// Returns true only when the patch reaches exactly resourceCount connected valid tiles. If
        /// the valid region around the origin is smaller, the frontier empties and the attempt
        /// fails.
        /// </summary>
        private bool TrySelectTiles(int resourceCount, HexTile sourceTile, ResourceConfig cfg, System.Random rng, out HexTile[] tiles)
        {
            tiles = null;

            if (!IsValidForLocation(sourceTile, cfg))
                return false;

            var selected = new System.Collections.Generic.List<HexTile> { sourceTile };
            var frontier = new System.Collections.Generic.List<HexTile>(sourceTile.Neighbors);

            while (selected.Count < resourceCount && frontier.Count > 0)
            {
                // Picking from the frontier at random makes the patch shape depend on the RNG
                // rather than on neighbor order.
                int index = rng.Next(frontier.Count);
                var candidate = frontier[index];
                frontier.RemoveAt(index);

                if (selected.Contains(candidate))
                    continue;

                if (!IsValidForLocation(candidate, cfg))
                    continue;

                selected.Add(candidate);

                foreach (var n in candidate.Neighbors)
                {
                    // Tiles already selected or queued are not added again. A rejected tile can be
                    // re-queued by a later neighbor, but it is rejected again.
                    if (!selected.Contains(n) && !frontier.Contains(n))
                        frontier.Add(n);
                }
            }

            if (selected.Count == resourceCount)
            {
                tiles = selected.ToArray();
                return true;
            }

            return false;
        }
        
        private bool IsValidForLocation(HexTile tile, ResourceConfig cfg)
        {
            return tile.Data.Biome == cfg.Biome &&
                   tile.CanHoldContent(cfg.Prefab).ok &&
                   cfg.resourceLocation switch
                   {
                       ResourceConfig.ResourceLocation.Inland => tile.Neighbors.All(t => t.Data.Biome == cfg.Biome),
                       ResourceConfig.ResourceLocation.Edge => tile.Neighbors.Any(t => t.Data.Biome != cfg.Biome),
                       ResourceConfig.ResourceLocation.Anywhere => true,
                       _ => false
                   };
        }
        
        private void GenerateCluster(HexTile[] targetTiles, ResourceConfig cfg, System.Random rng)
        {
            foreach (var tile in targetTiles)
            {
                if (tile == null)
                    continue;
                PlaceFeature(tile, cfg);
            }
        }

        private void PlaceFeature(HexTile tile, ResourceConfig cfg)
        {
            // Create a context for the prefab and tile
            var context = cfg.Prefab.MakePlacementContext(tile, 0);
            // The placement context is built from the prefab before instantiation. The instance is
            // parented under the tile's planet, initialized with the definition ID, and then
            // placed.
            NetworkTileContentBase feature = GameObject.Instantiate(cfg.Prefab, tile.Planet.transform);
            feature.Initialize(cfg.FeatureDefinition.Value.ID);
            
            // Place the prefab on the tile
            feature.Place(context);
        }
    }
}
