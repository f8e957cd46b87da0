/*
 * Geometry helpers for placing objects on hex tiles: a uniform scale that fits a tile, a rotation
 * that faces a neighboring tile, and a random point inside a tile.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Utils
{
    public static class TileUtils
    {
        public static Vector3 FitToTile(
            HexTile tile,
            GameObject objectToFit,
            float padding = 0.8f)
        {
            Bounds localBounds = objectToFit.transform.GetLocalBounds();

            float horizontalSize = Mathf.Max(localBounds.size.x, localBounds.size.z);
            float tileRadius = tile.GetRadius();

            // Example: a tile radius of 1 and an object 2 units wide give 1 / 1 * 0.8 = 0.8, so
            // the object spans 80% of the tile's diameter.
            float uniformScale = tileRadius / (horizontalSize / 2) * padding;

            return Vector3.one * uniformScale;
        }

        public static Quaternion GetRotationToNeighbor(HexTile tile, int neighborIndex, bool flattenY = false)
        {
            // Wraps indices that are too large. A negative index stays negative, because C# %
            // keeps the sign of the left operand.
            int index = neighborIndex % tile.Neighbors.Count;
            Vector3 dir;

            dir = (tile.Neighbors[index].WorldPosition - tile.WorldPosition);
            // Removes the part of the direction along the tile normal, so the rotation only turns
            // around the normal.
            if (flattenY) dir = Vector3.ProjectOnPlane(dir, tile.Normal);
            return Quaternion.LookRotation(dir.normalized, tile.Normal);
        }

        public static Vector3 GetRandomPointInTile(HexTile tile, System.Random rng)
        {
            var corners = tile.Data.CornerVertices;
            Vector3 center = tile.Data.CenterPosition;
            int sides = corners.Count;

            // Picks one wedge of the fan formed by the center and two adjacent corners. Each wedge
            // has the same chance of being picked, whatever its area.
            int i = rng.Next(0, sides);

            Vector3 a = center;
            Vector3 b = corners[i];
            Vector3 c = corners[(i + 1) % sides];

            float u = rng.NextFloat();
            float v = rng.NextFloat();
            // Reflecting a (u, v) pair that falls past the diagonal folds it back into the
            // triangle, so points stay uniform within the wedge.
            if (u + v > 1f)
            {
                u = 1f - u;
                v = 1f - v;
            }

            Vector3 pointLocal = a + u * (b - a) + v * (c - a);
            Transform planetTransform = tile.Planet.transform;
            Vector3 pointWorld = planetTransform.TransformPoint(pointLocal);

            // The result is in the planet's local space.
            return planetTransform.InverseTransformPoint(pointWorld);
        }
    }
}
