/*
 * Spawns a random cluster of tree prefabs on a tile under one parent object, then grows them from
 * zero to full size with an overshooting ease. The growth coroutine runs on the planet, since a
 * ScriptableObject cannot start coroutines. Random draws come from rng in a fixed order, so the
 * same seed and tile rebuild the same forest; reordering draws changes it.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere.Populators
{
    [CreateAssetMenu(menuName = "PlanetFactory/Populators/Forest")]
    public class ForestPopulator : BiomePopulator
    {
        [SerializeField] private GameObject[] treePrefabs;
        [SerializeField] private float maxTiltAngle = 10f;
        [SerializeField] private Vector2Int treeCountRange = new(3, 7);
        [SerializeField] private float growDuration = 1.0f;

        public override void Populate(HexTile tile, NetworkPlanet planet, System.Random rng)
        {
            if (treePrefabs == null || treePrefabs.Length == 0) 
                return;

            var parent = new GameObject($"Forest_{tile.Data.ID}");
            // With worldPositionStays false and an identity local transform, the parent shares the
            // planet's local space, so tile local positions apply directly to the trees.
            parent.transform.SetParent(planet.transform, false);
            parent.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

            // Next excludes its upper bound, hence +1: the default (3, 7) yields 3 to 7 trees.
            int count = rng.Next(treeCountRange.x, treeCountRange.y + 1);
            float radius = tile.GetRadius();

            List<TreeAnimData> spawnedTrees = new(count);

            for (int i = 0; i < count; i++)
            {
                var prefab = treePrefabs[rng.Next(0, treePrefabs.Length)];

                var localOffset = this.RandomPointInHex(radius, rng);
                var tileRot = tile.LocalRotation;

                // LocalRotation turns up toward the tile's outward direction, so an XZ offset lies
                // flat on the tile.
                Vector3 pos = tile.LocalPosition + (tileRot * localOffset);

                float tiltX = ((float)rng.NextDouble() * 2f - 1f) * maxTiltAngle;
                float tiltZ = ((float)rng.NextDouble() * 2f - 1f) * maxTiltAngle;
                float spinY = (float)rng.NextDouble() * 360f;

                var tiltRot = Quaternion.Euler(tiltX, spinY, tiltZ);
                var rot = tileRot * tiltRot;

                var go = GameObject.Instantiate(prefab, parent.transform);
                go.transform.localPosition = pos;
                go.transform.localRotation = rot;

                // More trees means smaller trees: radius 1 with 5 trees gives 1/3, then times 0.8
                // to 1.2.
                float baseScale = radius / (count * 0.6f);
                float variation = 0.8f + ((float)rng.NextDouble() * 0.4f);
                float finalScale = baseScale * variation;

                go.transform.localScale = Vector3.zero;

                spawnedTrees.Add(new TreeAnimData
                {
                    Transform = go.transform,
                    TargetScale = Vector3.one * finalScale
                });
            }

            if (spawnedTrees.Count > 0)
                planet.StartCoroutine(AnimateBatch(spawnedTrees));

            this.RegisterToPlanet(parent, tile);
        }

        private IEnumerator AnimateBatch(List<TreeAnimData> trees)
        {
            float timer = 0f;

            while (timer < growDuration)
            {
                timer += Time.deltaTime;

                float t = Mathf.Clamp01(timer / growDuration);
                float overshoot = 1.70158f;
                float c5 = overshoot + 1;
                // Ease-out-back: 0 at t = 0, rises past 1, then settles at exactly 1 when t = 1.
                float eased = 1 + c5 * Mathf.Pow(t - 1, 3) + overshoot * Mathf.Pow(t - 1, 2);

                for (int i = 0; i < trees.Count; i++)
                {
                    // A destroyed Unity object compares equal to null, so trees removed mid-growth
                    // are skipped.
                    if (trees[i].Transform == null) continue;
                    trees[i].Transform.localScale = trees[i].TargetScale * eased;
                }

                yield return null;
            }

            // Snaps each surviving tree to its exact target, which also covers a growDuration of
            // zero or less, where the loop never runs.
            for (int i = 0; i < trees.Count; i++)
            {
                if (trees[i].Transform != null)
                    trees[i].Transform.localScale = trees[i].TargetScale;
            }
        }

        private Vector3 RandomPointInHex(float radius, System.Random rng)
        {
            // The square root spreads points evenly over the disc's area instead of bunching them
            // at the centre; 0.8 keeps them within 80% of the centre-to-corner distance.
            float r = radius * Mathf.Sqrt((float)rng.NextDouble()) * 0.8f;
            float theta = (float)rng.NextDouble() * Mathf.PI * 2f;

            float x = r * Mathf.Cos(theta);
            float z = r * Mathf.Sin(theta);

            return new Vector3(x, 0, z);
        }

        private struct TreeAnimData
        {
            public Transform Transform;
            public Vector3 TargetScale;
        }
    }
}
