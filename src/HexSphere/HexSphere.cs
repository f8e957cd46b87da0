/*
 * Builds a tiled sphere planet and its terrain meshes. Tiles come from a generator that uses
 * subdivisions and Radius. Noise sampled per tile then drives biome assignment and stepped
 * heights, and the tiles are grouped into world-space chunks that each own a mesh and a
 * MeshCollider. Calls must run in order: InitializeComponent stores the planet,
 * NetworkInitializeComponent creates tiles with it, GenerateComponent shapes them and builds
 * chunks, and PostGenerateComponent spreads population over frames. Afterwards RefreshTileVisuals
 * only flags chunks, and LateUpdate rebuilds them and hands each new mesh to its collider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using ZenleVia.UnityUtils.Common;
using ZenleVia.UnityUtils.Common.Attributes;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    public class HexSphere : NetworkBehaviour, IPlanetComponent
    {
        // Generation Settings
        [Header("Generation Settings")]
        [SerializeField, Range(0, 10)] private int subdivisions = 3;
        /// <summary>
        /// Passed to the generator together with subdivisions when tiles are created.
        /// </summary>
        [field: SerializeField] public float Radius { get; private set; } = 5f;
        /// <summary>
        /// Edge length of the cubic grid cells that group tiles into chunks, in the tiles' own
        /// coordinates; a smaller value gives more, smaller chunks that rebuild independently.
        /// </summary>
        [SerializeField] private float chunkSize = 3f; // world-space chunk size

        // Biomes & Terrain
        [Header("Terrain Noise")]
        [InlineInspector, SerializeField] private NoiseProfile noiseProfile;
        [Header("Biomes")]
        [SerializeField] private BiomeEntry[] biomes = Array.Empty<BiomeEntry>();
        /// <summary>
        /// Scales whole-number biome heights into Height values, so cliffs between tiles are
        /// multiples of this.
        /// </summary>
        [SerializeField] private float stepHeight = 0.5f;

        [SerializeField] private Material innerSphereMat;
        private Transform chunksParent;

        /// <summary>
        /// Set in GenerateComponent and reused afterwards for biome assignment and population, so
        /// later consumers continue one seeded sequence.
        /// </summary>
        public System.Random Rng { get; private set; }

        private HexSphereGenerator generator;
        /// <summary>
        /// Created in NetworkInitializeComponent; GetClosestTile is the only reader here that
        /// checks it for null, so the rest need that call first.
        /// </summary>
        private Dictionary<int, HexTile> tilesLookup;
        public IReadOnlyDictionary<int, HexTile> TilesLookup => tilesLookup;
        public IEnumerable<HexTile> Tiles => tilesLookup.Values;

        private NetworkPlanet planet;

        /// <summary>
        /// Keyed by GetChunkCoordinate of tile centers, so a chunk exists only for a cell that
        /// holds at least one tile.
        /// </summary>
        private readonly Dictionary<Vector3Int, HexSphereChunk> chunks =
            new Dictionary<Vector3Int, HexSphereChunk>();

        /// <summary>
        /// One collider per chunk, added once in InitializeChunks; LateUpdate looks chunks up here
        /// to swap in each rebuilt mesh.
        /// </summary>
        private readonly Dictionary<HexSphereChunk, MeshCollider> chunkColliders =
            new Dictionary<HexSphereChunk, MeshCollider>();

        public void InitializeComponent(NetworkPlanet planet)
        {
            this.planet = planet;
        }

        public HexTile GetTile(int id)
        {
            // An unknown id yields null, since TryGetValue leaves tile at its default.
            tilesLookup.TryGetValue(id, out var tile);
            return tile;
        }

        // Caches
        private List<BiomeDefinition> usedBiomesCache;
        /// <summary>
        /// Maps each used biome to its material slot and submesh index; filled in InitializeChunks
        /// so both use the same order.
        /// </summary>
        private Dictionary<BiomeDefinition, int> biomeToIndex;

        /// <summary>
        /// This list and candidateDistances are kept in step index by index; GetClosestChunks
        /// returns this same instance, so its contents are overwritten on the next call.
        /// </summary>
        private readonly List<HexSphereChunk> chunkCandidates = new List<HexSphereChunk>();
        private readonly List<float> candidateDistances = new List<float>();

        private Dictionary<BiomeDefinition, List<HexTile>> tilesByBiome;

        public HexTile GetRandomTileOfBiome(BiomeDefinition biome, System.Random rng)
        {
            // Returns null before PrepareTilesForGeneration has built the grouping, or when no
            // tile ended up with this biome.
            if (tilesByBiome == null || !tilesByBiome.TryGetValue(biome, out var list) || list.Count == 0)
                return null;

            // The caller's rng is used rather than Rng, so the pick depends on the caller's
            // sequence.
            int idx = rng.Next(list.Count);
            return list[idx];
        }

        public bool TryGetTile(int id, out HexTile tile)
        {
            return tilesLookup.TryGetValue(id, out tile);
        }

        /// <summary>
        /// Needs InitializeComponent first because each HexTile is built with the stored planet;
        /// calling it again replaces every earlier tile.
        /// </summary>
        public void NetworkInitializeComponent()
        {
            tilesLookup = new Dictionary<int, HexTile>();
            generator = new HexSphereGenerator();

            var tiles = generator.Generate(subdivisions, Radius);

            foreach (var tileData in tiles)
            {
                var tile = new HexTile(tileData, planet);
                tilesLookup[tileData.ID] = tile;
            }
        }

        public void GenerateComponent(System.Random rng, bool isServer)
        {
            // Stored before PrepareTilesForGeneration because BiomeAssigner draws from Rng there.
            Rng = rng;

            // Generate shared random noise offsets
            var heightOffset = new Vector3(
                rng.Next(-10000, 10000),
                rng.Next(-10000, 10000),
                rng.Next(-10000, 10000)
            );
            var temperatureOffset = new Vector3(
                rng.Next(-10000, 10000),
                rng.Next(-10000, 10000),
                rng.Next(-10000, 10000)
            );
            var moistureOffset = new Vector3(
                rng.Next(-10000, 10000),
                rng.Next(-10000, 10000),
                rng.Next(-10000, 10000)
            );

            // Offsets are drawn in a fixed order of height, temperature and moisture, nine draws
            // in all, each in [-10000, 10000) since Next excludes its upper bound. A peer seeded
            // the same way gets identical terrain only if it makes these calls in this order.
            var noiseOffsets = (heightOffset, temperatureOffset, moistureOffset);

            // Created before InitializeChunks because CreateChunk parents every chunk under it.
            chunksParent = new GameObject("Chunks").transform;
            chunksParent.SetParent(transform, false);

            // Shared tile preparation for both server and client
            PrepareTilesForGeneration(noiseOffsets);

            // Cache neighbors for all tiles
            foreach (var tile in tilesLookup.Values)
            {
                // Neighbors are cached before InitializeChunks because building walls finds
                // edge-sharing tiles through tile.Neighbors.
                var ordered = GetOrderedNeighbors(tile);
                tile.SetNeighbors(ordered);
            }

            // Build terrain mesh
            InitializeChunks();
            
            // Inner sphere
            GenerateInnerSphere();
        }

        public void PostGenerateComponent()
        {
            // Runs as a coroutine on this behaviour, so population continues over later frames
            // after this method returns.
            StartCoroutine(PopulateCoroutine());
        }

        private void InitializeChunks()
        {
            chunks.Clear();

            // Distinct keeps the order of first appearance in tilesLookup, and that order decides
            // each biome's material slot and submesh index.
            usedBiomesCache = tilesLookup.Values.Select(t => t.Data.Biome).Distinct().ToList();
            var materials = new Material[usedBiomesCache.Count];
            biomeToIndex = new Dictionary<BiomeDefinition, int>();

            for (int i = 0; i < usedBiomesCache.Count; i++)
            {
                // materials and biomeToIndex share the index, so submesh i in every chunk renders
                // with its biome's SurfaceMaterial.
                materials[i] = usedBiomesCache[i].SurfaceMaterial;
                biomeToIndex[usedBiomesCache[i]] = i;
            }

            foreach (var tile in tilesLookup.Values)
            {
                var chunkCoord = GetChunkCoordinate(tile.Data.CenterPosition);

                if (!chunks.TryGetValue(chunkCoord, out var chunk))
                {
                    chunk = CreateChunk(chunkCoord, materials);
                    chunks.Add(chunkCoord, chunk);
                }

                chunk.AddTile(tile);
            }

            foreach (var chunk in chunks.Values)
            {
                // Meshes are built only after all tiles are placed, because one rebuild covers
                // every tile in the chunk.
                chunk.RebuildMesh();

                // RebuildMesh creates a new Mesh each time, so LateUpdate hands each rebuilt mesh
                // to this collider as well.
                var chunkCollider = chunk.gameObject.AddComponent<MeshCollider>();
                // The collider shares the filter's mesh, so it matches the rendered geometry;
                // every chunk here has at least one tile, so this is not null.
                chunkCollider.sharedMesh = chunk.Mesh;
                chunkColliders[chunk] = chunkCollider;
            }
        }

        private HexSphereChunk CreateChunk(Vector3Int coord, Material[] mats)
        {
            var go = new GameObject($"Chunk_{coord}");
            go.transform.SetParent(chunksParent, false);
            // An identity local transform keeps chunk vertices in the same coordinates as tile
            // positions, which AddTileGeometry writes directly.
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            // Copying the sphere's layer makes layer-based physics queries and culling treat
            // chunks like the sphere itself.
            go.layer = gameObject.layer;

            var chunk = go.AddComponent<HexSphereChunk>();
            chunk.Initialize(this, mats);
            return chunk;
        }

        /// <summary>
        /// Floors each axis after dividing by chunkSize, so negative positions fall in negative
        /// cells; with chunkSize 3, (4.5, -0.2, 2.9) maps to (1, -1, 0).
        /// </summary>
        private Vector3Int GetChunkCoordinate(Vector3 pos)
        {
            return new Vector3Int(
                Mathf.FloorToInt(pos.x / chunkSize),
                Mathf.FloorToInt(pos.y / chunkSize),
                Mathf.FloorToInt(pos.z / chunkSize)
            );
        }

        public List<BiomeDefinition> GetUsedBiomes()
        {
            // Null until InitializeChunks runs; the cached list itself is returned.
            return usedBiomesCache;
        }

        public int GetBiomeIndex(BiomeDefinition biome)
        {
            // A biome not seen during InitializeChunks falls back to slot 0, so its tile renders
            // with the first material.
            return biomeToIndex.TryGetValue(biome, out var idx) ? idx : 0;
        }

        public void RefreshTileVisuals(HexTile tile)
        {
            // Tile being destroyed/modified -> mark its chunk dirty
            var chunkCoord = GetChunkCoordinate(tile.Data.CenterPosition);
            // The chunk is found through the tile's center cell, the same key InitializeChunks
            // used.
            if (chunks.TryGetValue(chunkCoord, out var chunk))
                chunk.IsDirty = true;

            // Also mark neighboring chunks dirty (for edge faces)
            foreach (var neigh in tile.Neighbors)
            {
                // Neighbor chunks are flagged because a neighbor's wall toward this tile depends
                // on this tile's height; a neighbor in the same cell is skipped since that chunk
                // is already flagged.
                var neighCoord = GetChunkCoordinate(neigh.Data.CenterPosition);
                if (neighCoord != chunkCoord && chunks.TryGetValue(neighCoord, out var neighChunk))
                    neighChunk.IsDirty = true;
            }
        }

        /// <summary>
        /// Only flagged chunks are rebuilt, at most once each per frame, however many
        /// RefreshTileVisuals calls flagged them.
        /// </summary>
        private void LateUpdate()
        {
            // This runs on both clients and server.
            foreach (var chunk in chunks.Values)
            {
                if (chunk.IsDirty)
                {
                    chunk.RebuildMesh();
                    // Without this the collider would keep the mesh that RebuildMesh just
                    // destroyed.
                    chunkColliders[chunk].sharedMesh = chunk.Mesh;
                }
            }
        }


        private void PrepareTilesForGeneration((Vector3 heightOffset, Vector3 temperatureOffset, Vector3 moistureOffset) noiseOffsets)
        {
            // Sample noise maps
            var heightNoise = noiseProfile.HeightNoise;
            // Each noise setting gets its seeded offset before any sampling below.
            heightNoise.offset = noiseOffsets.heightOffset;
            var temperatureNoise = noiseProfile.TemperatureNoise;
            temperatureNoise.offset = noiseOffsets.temperatureOffset;
            var moistureNoise = noiseProfile.MoistureNoise;
            moistureNoise.offset = noiseOffsets.moistureOffset;

            // The highest top of any biome height range, at least 1 so the factor maxBiomeHeight -
            // 1 below is never negative; biomes must not be empty, since Max throws on an empty
            // sequence.
            var maxBiomeHeight = Mathf.Max(1, biomes.Max(b => b.Biome.BiomeHeightRange.y));

            var sampledNoise = new Dictionary<TileData, float>(tilesLookup.Count);
            var sampledTemperature = new Dictionary<TileData, float>(tilesLookup.Count);
            var sampledMoisture = new Dictionary<TileData, float>(tilesLookup.Count);

            foreach (var tileMan in tilesLookup.Values)
            {
                var tile = tileMan.Data;

                // Noise is sampled on the unit direction, so the same pattern applies whatever the
                // radius.
                var normalPos = tile.CenterPosition.normalized;
                // InverseLerp maps [-strength, strength] onto [0, 1] and clamps; with strength 2 a
                // noise value of 1 gives 0.75, and anything beyond ±2 becomes 0 or 1.
                var normalizedNoise =
                    Mathf.InverseLerp(-heightNoise.strength, heightNoise.strength,
                        Noise.Evaluate(normalPos, heightNoise));

                var normalizedTemperature =
                    Mathf.InverseLerp(-temperatureNoise.strength, temperatureNoise.strength,
                        Noise.Evaluate(normalPos, temperatureNoise));

                var normalizedMoisture =
                    Mathf.InverseLerp(-moistureNoise.strength, moistureNoise.strength,
                        Noise.Evaluate(normalPos, moistureNoise));

                sampledNoise[tile] = normalizedNoise;
                sampledTemperature[tile] = normalizedTemperature;
                sampledMoisture[tile] = normalizedMoisture;
            }

            // Biome assignment sees only temperature and moisture; the height sample is used
            // afterwards for elevation within the chosen biome.
            BiomeAssigner.AssignBiomesWithPercentages(
                tilesLookup.Values.Select(t => t.Data).ToList(),
                biomes,
                sampledTemperature,
                sampledMoisture,
                Rng // We don't need to re-seed here, as we're doing this on all clients
            );

            // Height based on biome and noise
            foreach (var tileMan in tilesLookup.Values)
            {
                var tile = tileMan.Data;
                var biome = tile.Biome;
                var minHeight = biome.BiomeHeightRange.x;
                var maxHeight = biome.BiomeHeightRange.y;

                // The sample scales to 0..maxBiomeHeight-1 and is then clamped to the tile's biome
                // range; with maxBiomeHeight 6 a sample of 0.6 gives 3, and a biome range of 4..6
                // lifts it to 4.
                var biomeHeight = Mathf.Clamp(sampledNoise[tile] * (maxBiomeHeight - 1),
                    minHeight, maxHeight);

                // Rounding snaps heights to whole steps, so with stepHeight 0.5 a biome height of
                // 3 becomes Height 1.5.
                tile.Height = Mathf.RoundToInt(biomeHeight) * stepHeight;
                tileMan.RecalculateTransform(); // Update center positions
            }

            // Built after biome assignment so GetRandomTileOfBiome sees final biomes; it is
            // rebuilt from scratch on each generation.
            tilesByBiome = new Dictionary<BiomeDefinition, List<HexTile>>();

            foreach (var tile in tilesLookup.Values)
            {
                if (!tilesByBiome.TryGetValue(tile.Data.Biome, out var list))
                {
                    list = new List<HexTile>();
                    tilesByBiome[tile.Data.Biome] = list;
                }

                list.Add(tile);
            }
        }

        private System.Collections.IEnumerator PopulateCoroutine()
        {
            // With 50 tiles per slice, 120 tiles yield after the 50th and 100th and finish the
            // last 20 on the third frame.
            var batchSize = 50; // tiles per frame/slice
            var count = 0;

            foreach (var t in tilesLookup.Values)
            {
                // Tiles without a biome or populator still count toward the batch but do nothing.
                if (t.Data.Biome != null && t.Data.Biome.Populator != null)
                {
                    // Rng continues the sequence left by generation, so population results depend
                    // on every earlier draw from it.
                    t.Data.Biome.Populator.Populate(t, planet, Rng);
                }

                count++;
                if (count >= batchSize)
                {
                    count = 0;
                    yield return null; // let one frame pass
                }
            }
        }

        private void GenerateInnerSphere()
        {
        }

        /// <summary>
        /// Sorts direct neighbors by angle around the tile's normal, measured from the first
        /// neighbor, so the result runs in one rotational direction starting there; a tile with no
        /// neighbor in the lookup gets an empty array.
        /// </summary>
        public HexTile[] GetOrderedNeighbors(HexTile tile)
        {
            var center = tile.Data.CenterPosition;
            var normal = center.normalized;

            var neighbors = GetNeighbors(tile, 1);
            var referenceNeighbor = neighbors.FirstOrDefault(n => n != null);
            if (referenceNeighbor == null) return Array.Empty<HexTile>();

            // Projecting onto the tangent plane removes the radial part, so angles reflect only
            // direction around the tile.
            var refDir = Vector3.ProjectOnPlane(referenceNeighbor.Data.CenterPosition - center, normal).normalized;

            return neighbors.OrderBy(neighbor =>
            {
                var dir = Vector3.ProjectOnPlane(neighbor.Data.CenterPosition - center, normal).normalized;
                // Adding 360 and taking the remainder maps SignedAngle's -180..180 onto 0..360:
                // -90 becomes 270, 30 stays 30, and the reference neighbor itself is 0 and sorts
                // first.
                return (Vector3.SignedAngle(refDir, dir, normal) + 360f) % 360f;
            }).ToArray();
        }


        /// <summary>
        /// Breadth-first search returning each reached tile with its step count and never the start
        /// tile; maxDepth 2 returns direct neighbors with 1 and their neighbors with 2.
        /// </summary>
        public Dictionary<HexTile, int> GetNeighborsWithinDepth(HexTile tile, int maxDepth)
        {
            var result = new Dictionary<HexTile, int>();

            if (tile == null || maxDepth <= 0)
                return result;

            // The start is marked visited first so it never appears in the result through a
            // neighbor's link.
            var visited = new HashSet<int> { tile.Data.ID };
            var queue = new Queue<(HexTile tile, int depth)>();

            queue.Enqueue((tile, 0));

            while (queue.Count > 0)
            {
                var (current, depth) = queue.Dequeue();

                // Tiles at the depth limit stay in the result, but their neighbors are not
                // explored.
                if (depth >= maxDepth)
                    continue;

                foreach (var neighborId in current.Data.NeighbourIds)
                {
                    // Add returns false for ids already seen, and the queue processes depths in
                    // order, so a tile reached by two paths keeps its shallowest depth.
                    if (!visited.Add(neighborId))
                        continue;

                    // An id with no tile stays marked visited and is dropped.
                    if (!tilesLookup.TryGetValue(neighborId, out var neighborTile))
                        continue;

                    int neighborDepth = depth + 1;
                    result[neighborTile] = neighborDepth;
                    queue.Enqueue((neighborTile, neighborDepth));
                }
            }

            return result;
        }

        /// <summary>
        /// Depth 1 keeps NeighbourIds order and skips unknown ids; deeper searches return the
        /// breadth-first result's keys in dictionary enumeration order.
        /// </summary>
        public HexTile[] GetNeighbors(HexTile tile, int depth = 1)
        {
            if (tile == null || depth <= 0)
                return Array.Empty<HexTile>();

            if (depth == 1)
            {
                // Just return direct neighbors at depth 1
                var list = new List<HexTile>();
                foreach (var neighborId in tile.Data.NeighbourIds)
                {
                    if (tilesLookup.TryGetValue(neighborId, out var neighborTile))
                        list.Add(neighborTile);
                }
                return list.ToArray();
            }

            // Use the multi-depth search
            return GetNeighborsWithinDepth(tile, depth).Keys.ToArray();
        }

        /// <summary>
        /// Keeps the depth nearest chunks by squared distance from each chunk's object center,
        /// replacing the current farthest candidate whenever a nearer chunk appears; with fewer
        /// chunks than depth all are returned, and the result is unsorted.
        /// </summary>
        private List<HexSphereChunk> GetClosestChunks(Vector3 worldPosition, int depth)
        {
            chunkCandidates.Clear();
            candidateDistances.Clear();

            // Limit how many chunks we keep
            foreach (var chunk in chunks.Values)
            {
                var chunkPos = chunk.transform.GetObjectCenter(false);      // world center of chunk
                // Squared distance keeps the same ordering as distance without a square root.
                var dist = (chunkPos - worldPosition).sqrMagnitude;

                if (chunkCandidates.Count < depth)
                {
                    chunkCandidates.Add(chunk);
                    candidateDistances.Add(dist);
                    continue;
                }

                // Find the chunk with the max distance (worst) to replace if we find a closer one
                var maxIndex = 0;
                var maxDist = candidateDistances[0];
                for (var i = 1; i < candidateDistances.Count; i++)
                {
                    if (candidateDistances[i] > maxDist)
                    {
                        maxDist = candidateDistances[i];
                        maxIndex = i;
                    }
                }

                // On a tie with the current worst, the chunk already held is kept.
                if (dist < maxDist)
                {
                    chunkCandidates[maxIndex] = chunk;
                    candidateDistances[maxIndex] = dist;
                }
            }

            return chunkCandidates;
        }

        /// <summary>
        /// Picks the candidate tile whose center direction lies nearest the point's direction from
        /// the sphere center, looking only at tiles in the three nearest chunks.
        /// </summary>
        public HexTile GetClosestTile(Vector3 worldPosition)
        {
            if (tilesLookup == null || tilesLookup.Count == 0)
                return null;

            // 1) Find the few chunks close to the click
            var closestChunks = GetClosestChunks(worldPosition, 3);

            // 2) Convert to local space once
            var localClick = transform.InverseTransformPoint(worldPosition);
            // Only direction counts, so the point's height above or below the surface does not
            // change which tile wins.
            var clickDir = localClick.normalized;

            // 3) Look only at tiles in those chunks
            var best = (HexTile)null;
            // Starts below -1, the lowest dot of two unit vectors, so the first tile always
            // becomes best.
            var bestDot = -2f;

            // Collect candidate tiles from those chunks first
            var candidateTiles = new List<HexTile>();
            foreach (var chunk in closestChunks)
            {
                candidateTiles.AddRange(chunk.Tiles);
            }

            // No candidate tiles found
            if (candidateTiles.Count == 0)
                return null;

            foreach (var tile in candidateTiles)
            {
                var tileDir = tile.Data.CenterPosition; // already local

                // cheap proxy for distance: dot product
                var dot = Vector3.Dot(clickDir, tileDir.normalized);
                if (dot > bestDot)
                {
                    bestDot = dot;
                    best = tile;
                }
            }

            return best;
        }
    }

    /// <summary>
    /// Holds a set of tiles and rebuilds one mesh for them all, with one submesh per used biome;
    /// RequireComponent guarantees the filter and renderer that Initialize fetches.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class HexSphereChunk : MonoBehaviour
    {
        private MeshFilter meshFilter;
        private MeshRenderer meshRenderer;
        private HexSphere hexSphere;

        private readonly List<HexTile> tiles = new List<HexTile>();

        /// <summary>
        /// Starts true so the first RebuildMesh after creation always builds.
        /// </summary>
        public bool IsDirty { get; set; } = true;

        /// <summary>
        /// Whatever the filter holds now; after each rebuild this is a different Mesh instance.
        /// </summary>
        public Mesh Mesh => meshFilter.sharedMesh;

        /// <summary>
        /// A read-only wrapper, so tiles can only be added through AddTile, which flags the chunk
        /// dirty.
        /// </summary>
        public IReadOnlyList<HexTile> Tiles => tiles.AsReadOnly();

        /// <summary>
        /// Must run before any rebuild, since RebuildMesh reads meshFilter and hexSphere set here;
        /// the materials order must match GetBiomeIndex's slots.
        /// </summary>
        public void Initialize(HexSphere hexSphere, Material[] materials)
        {
            this.hexSphere = hexSphere;
            meshFilter = GetComponent<MeshFilter>();
            meshRenderer = GetComponent<MeshRenderer>();
            meshRenderer.sharedMaterials = materials;
        }

        public void AddTile(HexTile tile)
        {
            tiles.Add(tile);
            IsDirty = true;
        }

        public void RebuildMesh()
        {
            // A clean chunk returns at once, so repeated calls cost nothing.
            if (!IsDirty) return;
            if (tiles.Count == 0)
            {
                // An empty chunk gets no mesh and keeps IsDirty set.
                meshFilter.sharedMesh = null;
                return;
            }

            var usedBiomes = hexSphere.GetUsedBiomes();
            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var normals = new List<Vector3>();
            // One triangle list per used biome, indexed like the materials array, so each tile's
            // faces land in its biome's submesh.
            var trisPerMat = new List<int>[usedBiomes.Count];

            for (var i = 0; i < usedBiomes.Count; i++)
                trisPerMat[i] = new List<int>();

            foreach (var tile in tiles)
            {
                // Destroyed tiles add no geometry, so after RefreshTileVisuals their hole shows on
                // the next rebuild.
                if (tile.IsDestroyed)
                    continue;
                
                var biomeIndex = hexSphere.GetBiomeIndex(tile.Data.Biome);
                // Skips a tile whose index lies outside this chunk's submesh lists.
                if (biomeIndex < 0 || biomeIndex >= trisPerMat.Length)
                    continue;

                AddTileGeometry(tile, vertices, uvs, normals, trisPerMat[biomeIndex]);
            }

            var mesh = new Mesh
            {
                name = "Chunk_" + name,
                indexFormat = vertices.Count > 65000
                    ? UnityEngine.Rendering.IndexFormat.UInt32
                    : UnityEngine.Rendering.IndexFormat.UInt16
            };
            mesh.SetVertices(vertices);
            mesh.SetUVs(0, uvs);
            mesh.SetNormals(normals);

            // The submesh count equals the material count, so submesh i pairs with
            // sharedMaterials[i].
            mesh.subMeshCount = usedBiomes.Count;
            for (var i = 0; i < usedBiomes.Count; i++)
                mesh.SetTriangles(trisPerMat[i], i);

            mesh.RecalculateBounds();
            mesh.RecalculateNormals();
            // The mesh it replaces was built here too, and nothing else holds it.
            if (meshFilter.sharedMesh != null)
                Destroy(meshFilter.sharedMesh);
            meshFilter.sharedMesh = mesh;

            IsDirty = false;
        }

        /// <summary>
        /// Appends one tile: a top fan at its raised radius and side walls wherever it stands above
        /// its edge neighbor or has none. Faces share no vertices, so each keeps its own normals; a
        /// hexagon top adds 7 vertices and 6 triangles, and each wall adds 4 vertices and 2
        /// triangles.
        /// </summary>
        private void AddTileGeometry(HexTile tile, List<Vector3> verts, List<Vector2> uvs, List<Vector3> normals,
            List<int> tris)
        {
            Vector2 GetUV(Vector3 point)
            {
                // Planar projection of x and z scaled by 0.1; a point at (10, 3, -5) gets UV (1,
                // -0.5).
                return new Vector2(point.x, point.z) * 0.1f;
            }
            // ---------------------------------------------------------
            // 1. TOP FACE (UP)
            // ---------------------------------------------------------
            var centerDir = tile.Data.CenterPosition.normalized;
            // Raising by Height along the center direction keeps the top face concentric with the
            // sphere.
            var radius = tile.Data.CenterPosition.magnitude + tile.Data.Height;

            var centerPos = centerDir * radius;

            var baseIdx = verts.Count;
            verts.Add(centerPos);
            uvs.Add(GetUV(centerPos));
            normals.Add(centerDir); // Top face normal is just the up vector

            var cornerCount = tile.Data.CornerVertices.Count;
            for (var i = 0; i < cornerCount; i++)
            {
                var dir = tile.Data.CornerVertices[i].normalized;
                // Corners use the center's radius rather than their own, so every corner of a tile
                // sits at one height.
                var corner = dir * radius;
                verts.Add(corner);
                uvs.Add(GetUV(corner));
                normals.Add(centerDir);
            }

            // Top Faces (fan of triangles)
            for (var i = 0; i < cornerCount; i++)
            {
                var c1 = baseIdx + 1 + i;
                // The modulo wraps the last triangle back to the first corner, closing the fan.
                var c2 = baseIdx + 1 + ((i + 1) % cornerCount);
                tris.Add(baseIdx); tris.Add(c1); tris.Add(c2);
            }

            // ---------------------------------------------------------
            // 2. SIDE FACES (CLIFFS)
            // ---------------------------------------------------------
            // Iterate over corners to find edges (Pillar + Corner + NextCorner)
            for (var i = 0; i < cornerCount; i++)
            {
                var nextI = (i + 1) % cornerCount;
                var cornerDir1 = tile.Data.CornerVertices[i].normalized;
                var cornerDir2 = tile.Data.CornerVertices[nextI].normalized;

                // Find which neighbor shares this edge
                var neighbor = FindNeighborSharingEdge(tile, cornerDir1, cornerDir2);
                // A missing neighbor counts as height 0, so border edges get walls down to the
                // base radius.
                var neighborHeight = (neighbor != null) ? neighbor.Data.Height : 0f;

                // Only generate a wall if there is no neighbor or we are HIGHER than the neighbor
                // (This handles the visual difference)
                if (neighbor == null || tile.Data.Height > neighborHeight)
                {
                    // Calculate heights
                    var topRadius = tile.Data.CenterPosition.magnitude + tile.Data.Height;
                    // Only the higher side builds the shared wall, so each step between two tiles
                    // gets one face and equal heights get none; heights 1.5 and 0.5 give a wall
                    // from radius plus 1.5 down to radius plus 0.5, using this tile's center
                    // magnitude.
                    var bottomRadius = tile.Data.CenterPosition.magnitude + neighborHeight;

                    // Build Quad: Top1, Top2, Bottom2, Bottom1
                    var p1 = cornerDir1 * topRadius;
                    var p2 = cornerDir2 * topRadius;
                    var p3 = cornerDir2 * bottomRadius;
                    var p4 = cornerDir1 * bottomRadius;

                    // Wall normal is perpendicular to the edge
                    var wallNormal = Vector3.Cross(p2 - p1, p4 - p1).normalized;

                    var vCount = verts.Count;
                    verts.Add(p1); uvs.Add(GetUV(p1)); normals.Add(wallNormal);
                    verts.Add(p2); uvs.Add(GetUV(p2)); normals.Add(wallNormal);
                    verts.Add(p3); uvs.Add(GetUV(p3)); normals.Add(wallNormal);
                    verts.Add(p4); uvs.Add(GetUV(p4)); normals.Add(wallNormal);

                    // Triangles (Winding Order: 0-2-1, 0-3-2 for outside face)
                    tris.Add(vCount + 0); tris.Add(vCount + 2); tris.Add(vCount + 1);
                    // Reversing either triangle's order would make it face inward and be removed
                    // by back-face culling.
                    tris.Add(vCount + 0); tris.Add(vCount + 3); tris.Add(vCount + 2);
                }
            }
        }

        /// <summary>
        /// Finds the neighbor that shares the edge (not just a vertex) between the two corner directions
        /// </summary>
        private HexTile FindNeighborSharingEdge(HexTile tile, Vector3 c1Dir, Vector3 c2Dir)
        {
            // Directions are compared on the unit sphere, so tiles at different heights still
            // match; 0.01 is the tolerance between corner directions.
            var epsilon = 0.01f;
            // Searches only tile.Neighbors, set in GenerateComponent; the first tile holding both
            // corner directions wins.
            foreach (var n in tile.Neighbors)
            {
                var hasC1 = false;
                var hasC2 = false;
                foreach (var v in n.Data.CornerVertices)
                {
                    if (Vector3.Distance(v.normalized, c1Dir) < epsilon) hasC1 = true;
                    if (Vector3.Distance(v.normalized, c2Dir) < epsilon) hasC2 = true;
                }
                if (hasC1 && hasC2) return n;
            }
            return null;
        }
    }
}
