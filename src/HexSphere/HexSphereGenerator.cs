/*
 * Builds a sphere of tiles as the dual of a subdivided icosahedron. Each pass splits every
 * triangle into four, vertices are then pushed out to the radius, and each vertex becomes a tile
 * whose corners are the centroids of the triangles around it. The vertices, triangles and
 * midpointCache fields are working state shared by the steps and reset by CreateBaseIcosahedron,
 * so Generate must run the steps in its order. Tile ids are finally renumbered breadth first from
 * the topmost tile, so the numbering depends on mesh shape alone.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    public class HexSphereGenerator
    {
        private List<Vector3> vertices;
        private List<Triangle> triangles;
        /// <summary>
        /// Maps an undirected edge, packed by GetMidpoint, to its midpoint vertex index, so two
        /// triangles sharing an edge share one new vertex.
        /// </summary>
        private Dictionary<long, int> midpointCache; // Optimization for subdivision

        /// <summary>
        /// Gives 20 × 4^n triangles and 10 × 4^n + 2 tiles; for example 1 subdivision yields 80
        /// triangles and 42 tiles (12 base vertices plus 30 edge midpoints).
        /// </summary>
        public List<TileData> Generate(int subdivisions, float radius)
        {
            CreateBaseIcosahedron();
            for (int i = 0; i < subdivisions; i++)
            {
                Subdivide();
            }
            ProjectToSphere(radius);
            var tiles = CreateDualMesh(radius);
            ReassignTileIds(tiles);
            return tiles;
        }

        #region Generation Steps

        private void CreateBaseIcosahedron()
        {
            vertices = new List<Vector3>();
            triangles = new List<Triangle>();
            midpointCache = new Dictionary<long, int>();

            // Magic numbers for icosahedron vertices
            float t = (1.0f + Mathf.Sqrt(5.0f)) / 2.0f;

            // t is the golden ratio; the cyclic permutations of (0, ±1, ±t) are the twelve
            // icosahedron corners, all the same length, so normalizing puts each on the unit
            // sphere.
            vertices.Add(new Vector3(-1, t, 0).normalized); // 0
            vertices.Add(new Vector3(1, t, 0).normalized);  // 1
            vertices.Add(new Vector3(-1, -t, 0).normalized); // 2
            vertices.Add(new Vector3(1, -t, 0).normalized);  // 3
            vertices.Add(new Vector3(0, -1, t).normalized);  // 4
            vertices.Add(new Vector3(0, 1, t).normalized);   // 5
            vertices.Add(new Vector3(0, -1, -t).normalized); // 6
            vertices.Add(new Vector3(0, 1, -t).normalized);  // 7
            vertices.Add(new Vector3(t, 0, -1).normalized);  // 8
            vertices.Add(new Vector3(t, 0, 1).normalized);  // 9
            vertices.Add(new Vector3(-t, 0, -1).normalized); // 10
            vertices.Add(new Vector3(-t, 0, 1).normalized);  // 11

            // 20 triangles
            triangles.Add(new Triangle(0, 11, 5));
            triangles.Add(new Triangle(0, 5, 1));
            triangles.Add(new Triangle(0, 1, 7));
            triangles.Add(new Triangle(0, 7, 10));
            triangles.Add(new Triangle(0, 10, 11));
            triangles.Add(new Triangle(1, 5, 9));
            triangles.Add(new Triangle(5, 11, 4));
            triangles.Add(new Triangle(11, 10, 2));
            triangles.Add(new Triangle(10, 7, 6));
            triangles.Add(new Triangle(7, 1, 8));
            triangles.Add(new Triangle(3, 9, 4));
            triangles.Add(new Triangle(3, 4, 2));
            triangles.Add(new Triangle(3, 2, 6));
            triangles.Add(new Triangle(3, 6, 8));
            triangles.Add(new Triangle(3, 8, 9));
            triangles.Add(new Triangle(4, 9, 5));
            triangles.Add(new Triangle(2, 4, 11));
            triangles.Add(new Triangle(6, 2, 10));
            triangles.Add(new Triangle(8, 6, 7));
            triangles.Add(new Triangle(9, 8, 1));
        }

        private void Subdivide()
        {
            var newTriangles = new List<Triangle>();
            foreach (var tri in triangles)
            {
                // A neighbouring triangle processed later finds these midpoints in the cache and
                // reuses them instead of duplicating the vertex.
                int a = GetMidpoint(tri.v1, tri.v2);
                int b = GetMidpoint(tri.v2, tri.v3);
                int c = GetMidpoint(tri.v3, tri.v1);

                // Three corner triangles plus the centre triangle a-b-c, each keeping the parent's
                // winding order.
                newTriangles.Add(new Triangle(tri.v1, a, c));
                newTriangles.Add(new Triangle(tri.v2, b, a));
                newTriangles.Add(new Triangle(tri.v3, c, b));
                newTriangles.Add(new Triangle(a, b, c));
            }
            // Only the finest level survives; the dual mesh is built from this list alone.
            triangles = newTriangles;
        }

        private int GetMidpoint(int v1, int v2)
        {
            // Create a unique key for the edge, order doesn't matter
            long key = ((long)Mathf.Min(v1, v2) << 32) + Mathf.Max(v1, v2);

            // Both directions of an edge give the same key, e.g. (11, 5) and (5, 11) both pack to
            // (5 << 32) + 11.
            if (midpointCache.TryGetValue(key, out int midpointIndex))
            {
                return midpointIndex;
            }

            // Not found, so create a new midpoint vertex
            Vector3 midpoint = (vertices[v1] + vertices[v2]) / 2f;
            // The midpoint is left inside the sphere, so later passes average unprojected points;
            // only ProjectToSphere moves vertices onto the surface.
            int newIndex = vertices.Count;
            vertices.Add(midpoint);
            midpointCache.Add(key, newIndex);
            return newIndex;
        }

        private void ProjectToSphere(float radius)
        {
            for (int i = 0; i < vertices.Count; i++)
            {
                // Normalizing then scaling places every vertex at exactly radius from the origin.
                vertices[i] = vertices[i].normalized * radius;
            }
        }

        private List<TileData> CreateDualMesh(float radius)
        {
            var tiles = new List<TileData>();

            // Create a tile for each vertex of the icosphere
            for (int i = 0; i < vertices.Count; i++)
            {
                // ID starts equal to the list index; the corner lookup below and the tiles[...]
                // indexing in ReassignTileIds rely on that until renumbering.
                tiles.Add(new TileData { ID = i, CenterPosition = vertices[i] });
            }

            var tileCornerLinks = new Dictionary<int, List<Vector3>>();

            // For each triangle, its center becomes a corner for its 3 constituent vertex-tiles
            foreach (var tri in triangles)
            {
                // The centroid lies slightly inside the sphere; it is pushed back out when the
                // corners are written.
                var triCenter = (vertices[tri.v1] + vertices[tri.v2] + vertices[tri.v3]) / 3f;
                AddValueToDict(tileCornerLinks, tri.v1, triCenter);
                AddValueToDict(tileCornerLinks, tri.v2, triCenter);
                AddValueToDict(tileCornerLinks, tri.v3, triCenter);

                // Two tiles are neighbors if they share an edge, in an icosphere they will always share corners if they share an edge
                AddNeighbor(tiles[tri.v1], tiles[tri.v2].ID);
                AddNeighbor(tiles[tri.v1], tiles[tri.v3].ID);
                AddNeighbor(tiles[tri.v2], tiles[tri.v1].ID);
                AddNeighbor(tiles[tri.v2], tiles[tri.v3].ID);
                AddNeighbor(tiles[tri.v3], tiles[tri.v1].ID);
                AddNeighbor(tiles[tri.v3], tiles[tri.v2].ID);
            }

            // Sort the tiles corner ids by angle so they are wound correctly
            foreach (var tile in tiles)
            {
                // Get its pole
                Vector3 pole = tile.CenterPosition.normalized;

                // Get the corners
                var corners = tileCornerLinks[tile.ID];
                // Each corner is projected onto the tile's tangent plane and measured as a signed
                // angle from corners[0] around the outward pole; angles fall in -180..180, so
                // ascending order walks once around the tile. Base vertices get five corners, all
                // others six.
                corners = corners.OrderBy(c => Vector3.SignedAngle(Vector3.ProjectOnPlane(corners[0] - tile.CenterPosition, pole), Vector3.ProjectOnPlane(c - tile.CenterPosition, pole), pole)).ToList();

                // Output the corners as normalized vertices radiating outward
                for (int i = 0; i < corners.Count; i++)
                {
                    // Rescales each centroid so the corners sit on the sphere with the tile
                    // centres.
                    tile.CornerVertices.Add(corners[i].normalized * radius);
                }
            }

            return tiles;
        }


        private void AddValueToDict<TKey, TValue>(Dictionary<TKey, List<TValue>> dict, TKey key, TValue value)
        {
            if (!dict.ContainsKey(key))
            {
                dict[key] = new();
            }
            dict[key].Add(value);
        }

        /// <summary>
        /// Each edge lies in two triangles, so every pair arrives twice; the Contains check keeps
        /// one entry.
        /// </summary>
        private void AddNeighbor(TileData tile, int neighborId)
        {
            if (!tile.NeighbourIds.Contains(neighborId))
            {
                tile.NeighbourIds.Add(neighborId);
            }
        }

        /// <summary>
        /// Numbers tiles in breadth-first order from the tile with the highest normalized y,
        /// visiting neighbours by ascending old id. The list is not reordered, so afterwards a
        /// tile's list index no longer equals its ID.
        /// </summary>
        private void ReassignTileIds(List<TileData> tiles)
        {
            // First sort the tiles by their normalized y's
            var start = tiles.OrderByDescending(t => t.CenterPosition.normalized.y).First();

            // Create a deterministic order by starting from the top tile and iterating through its neighbor ids in ascending order
            Queue<TileData> queue = new();
            // Tiles are marked visited when queued, not when dequeued, so a tile reachable from
            // several queued tiles enters the queue once.
            HashSet<int> visited = new();
            Dictionary<int, int> oldIdToNewId = new();

            queue.Enqueue(start);
            visited.Add(start.ID);

            var nextId = 0;

            // The mesh is connected, so every old id receives a new id, which the lookups below
            // need.
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                oldIdToNewId[current.ID] = nextId;
                nextId++;

                foreach (var nIdx in current.NeighbourIds.OrderBy(x => x))
                {
                    if (!visited.Contains(nIdx))
                    {
                        visited.Add(nIdx);
                        // tiles[nIdx] works because IDs still equal list indices at this point.
                        queue.Enqueue(tiles[nIdx]);
                    }
                }
            }

            // Reassign ids and neighbor ids
            foreach (var tile in tiles)
            {
                // Reassign tile id
                tile.ID = oldIdToNewId[tile.ID];

                // Reassign neighbour ids
                var newNeighbourIds = new List<int>();
                for (int i = 0; i < tile.NeighbourIds.Count; i++)
                {
                    newNeighbourIds.Add(oldIdToNewId[tile.NeighbourIds[i]]);
                }
                // Leaves each neighbour list in ascending new-id order.
                newNeighbourIds.Sort();
                tile.NeighbourIds = newNeighbourIds;
            }
        }

        #endregion
        /// <summary>
        /// Three indices into vertices.
        /// </summary>
        private struct Triangle
        {
            public int v1, v2, v3;
            public Triangle(int v1, int v2, int v3)
            {
                this.v1 = v1; this.v2 = v2; this.v3 = v3;
            }

        }
    }
}
