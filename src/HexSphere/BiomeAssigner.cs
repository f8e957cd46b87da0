/*
 * Assigns biomes to tiles so each biome gets close to its configured percentage of the tiles. The
 * method first turns each percentage into a tile quota and pushes any rounding surplus or
 * shortfall onto one biome. It then scatters random seed points for each biome and scores every
 * tile against every biome, mixing climate fit, nearness to that biome's seeds and Perlin noise.
 * Tiles are handled from the widest score spread down, and each takes its best-scoring biome that
 * still has quota left. Tiles whose Biome is still null at the end get the first entry's biome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    public static class BiomeAssigner
    {
        /// <summary>
        /// A random anchor point for one biome. A tile close to one of these raises that biome's
        /// spatial score.
        /// </summary>
        private class BiomeSeed
        {
            public BiomeDefinition Biome;
            public Vector3 Position;
        }

        /// <summary>
        /// Holds one score per biome, in the same order as the biomes array.
        /// </summary>
        private class TileScore
        {
            public TileData Tile;
            public List<(BiomeDefinition biome, float score)> Scores = new();
        }

        // Percentage-based biome assignment
        public static void AssignBiomesWithPercentages(
            List<TileData> tiles,
            BiomeEntry[] biomes,
            Dictionary<TileData, float> temperature,
            Dictionary<TileData, float> moisture,
            System.Random rng)
        {
            int totalTiles = tiles.Count;
            Debug.Log("AssignBiomes called on object: " + tiles.GetHashCode());
            // Biome definitions key the quota dictionary, and they compare by lowercased asset
            // name, so two entries with the same name in any casing make ToDictionary throw.
            foreach (var b in biomes)
                Debug.Log($"{b.Biome.name} | InstanceID: {b.Biome.GetInstanceID()}");

            // 1. Calculate how many tiles each biome *should* have
            var biomeCounts = biomes.ToDictionary(
                b => b.Biome,
                b => Mathf.RoundToInt(b.Percentage / 100f * totalTiles)
            );

            // 2. Fix rounding errors
            FixRoundingErrors(biomeCounts, totalTiles);

            // 3. Seeds :3
            var seeds = GenerateSeeds(tiles, biomes, rng);

            // 4. Precompute per-tile scores for all biomes
            var tileScores = ScoreTiles(tiles, seeds, biomes, temperature, moisture);

            // 5. Sort tiles by “confidence”: tiles with most distinct score go first
            var sortedTiles = tileScores
                .OrderByDescending(t => t.Scores.Max(s => s.score) - t.Scores.Min(s => s.score))
                .ToList();

            // 6. Assign biomes tile by tile
            foreach (var tileScore in sortedTiles)
            {
                // Tries the tile's biomes from highest to lowest score, and the first one with
                // quota left wins. If every quota is used up, the tile is left as it was until the
                // fallback below.
                foreach (var (biome, _) in tileScore.Scores.OrderByDescending(s => s.score))
                {
                    // A quota at zero, or pushed below zero by the rounding fix, is never chosen.
                    if (biomeCounts[biome] > 0)
                    {
                        tileScore.Tile.Biome = biome;
                        biomeCounts[biome]--;
                        break;
                    }
                }
            }

            // 7. Safety net :3
            foreach (var t in tiles.Where(t => t.Biome == null))
                t.Biome = biomes[0].Biome;
        }

        /// <summary>
        /// Example: 10 tiles and three biomes at 33% each round to 3 apiece, which is 9. The
        /// missing 1 goes to the first key the dictionary enumerates, giving 4, 3 and 3. If the
        /// percentages add up to well over 100, the difference is negative and can push that count
        /// below zero.
        /// </summary>
        private static void FixRoundingErrors(Dictionary<BiomeDefinition, int> counts, int total)
        {
            int assigned = counts.Values.Sum();
            int diff = total - assigned;
            if (diff == 0) return;

            // add/remove from the first biome(:
            var first = counts.Keys.First();
            counts[first] += diff;
        }

        private static List<BiomeSeed> GenerateSeeds(List<TileData> tiles, BiomeEntry[] biomes, System.Random rng)
        {
            var seeds = new List<BiomeSeed>();
            foreach (var entry in biomes)
            {
                // Spread runs from 0.1 to 2. A spread of 1 gives 4 seeds, a spread of 2 gives 8,
                // and a spread of 0.1 rounds to 0 and is clamped up to 1, so every biome has at
                // least one seed.
                int count = Mathf.Clamp(Mathf.RoundToInt(entry.Biome.Spread * 4), 1, 12);
                for (int i = 0; i < count; i++)
                {
                    // Seeds are drawn uniformly from the tiles, so one tile can hold several
                    // seeds, even seeds of different biomes.
                    var seedTile = tiles[rng.Next(tiles.Count)];
                    seeds.Add(new BiomeSeed { Biome = entry.Biome, Position = seedTile.CenterPosition });
                }
            }
            return seeds;
        }

        private static List<TileScore> ScoreTiles(
            List<TileData> tiles,
            List<BiomeSeed> seeds,
            BiomeEntry[] biomes,
            Dictionary<TileData, float> temperature,
            Dictionary<TileData, float> moisture)
        {
            var tileScores = new List<TileScore>();

            foreach (var tile in tiles)
            {
                var tileScore = new TileScore { Tile = tile };

                foreach (var b in biomes)
                {
                    var biome = b.Biome;

                    float tempDiff = Mathf.Abs(temperature[tile] - biome.Temperature);
                    float moistDiff = Mathf.Abs(moisture[tile] - biome.Moisture);
                    // For tile and biome values in 0..1, each difference is at most 1, so the fit
                    // lies in 0..1. Example: temperature 0.8 against 0.5 and moisture 0.4 against
                    // 0.5 give (0.3 + 0.1) * 0.5 = 0.2, so the fit is 0.8.
                    float biomeFit = 1f - (tempDiff + moistDiff) * 0.5f;

                    // Depends only on the tile, sampled from its x and y at frequency 4.
                    float noise = Mathf.PerlinNoise(tile.CenterPosition.x * 4f, tile.CenterPosition.y * 4f);

                    float spatialFit = float.MaxValue;
                    foreach (var seed in seeds.Where(s => s.Biome == biome))
                    {
                        float dist = Vector3.Distance(tile.CenterPosition, seed.Position);
                        if (dist < spatialFit) spatialFit = dist;
                    }
                    // Maps the distance d to the nearest seed as 1 / (1 + 0.15d). d = 0 gives 1, d
                    // ≈ 6.67 gives 0.5, and the score keeps falling toward 0 as d grows.
                    spatialFit = 1f / (1f + spatialFit * 0.15f);

                    // The weights add up to 1, so three inputs in 0..1 give a final score in 0..1.
                    float final = biomeFit * 0.55f + spatialFit * 0.30f + noise * 0.15f;
                    tileScore.Scores.Add((biome, final));
                }

                tileScores.Add(tileScore);
            }

            return tileScores;
        }
    }
}
