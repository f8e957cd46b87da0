/*
 * Places a piece of content on a hex tile and copies that placement to clients through Netcode for
 * GameObjects. On the server, Place spawns the object and writes the tile, content ID, planet and
 * facing index into network variables. It then sizes and turns the object and sends
 * SetParentClientRpc with the final transform. Clients rebuild the same state in WaitAndSetParent,
 * started either by that RPC or, for a late joiner, from the network variables in OnNetworkSpawn.
 * The coroutine waits until the planet is spawned locally and its tiles exist. Subclasses hook in
 * through OnPlaced, ScaleToTile and FootprintSize.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public abstract class NetworkTileContentBase : NetworkBehaviour, INetworkedTileContent
    {
        public int FacingNeighborIndex { get; protected set; } = -1;
        /// <summary>
        /// Replicated facing index that clients read in ReconstructPlacementContextClient; it stays
        /// -1 until Place writes it.
        /// </summary>
        protected NetworkVariable<int> netFacingNeighborIndex = new NetworkVariable<int>(-1, NetworkVariableReadPermission.Everyone);

        /// <summary>
        /// Holds the ID given by Initialize until Place copies it into netID, so Initialize has to
        /// run before Place.
        /// </summary>
        private TileContentID _id;

        /// <summary>
        /// Reads the replicated value, so clients see what the server wrote in Place; the setter
        /// writes a server-only network variable.
        /// </summary>
        public TileContentID ID
        {
            get => netID.Value;
            private set => netID.Value = value;
        }

        public HexTile OriginTile { get; protected set; }

        public IReadOnlyList<HexTile> Footprint { get; protected set; }

        /// <summary>
        /// Throws if OriginTile is still null, which is the case before placement or before a
        /// client's coroutine has found the tile.
        /// </summary>
        public NetworkPlanet Planet => OriginTile.Planet;

        [field: SerializeField] public PlacementProfile PlacementProfile { get; protected set; }

        #region Networking
        /// <summary>
        /// Tile index on the planet; -1 means not yet placed, and OnNetworkSpawn uses that to skip
        /// late-join reconstruction.
        /// </summary>
        private readonly NetworkVariable<int> netTileID = new NetworkVariable<int>(-1, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        private readonly NetworkVariable<TileContentID> netID = new NetworkVariable<TileContentID>(default, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);
        /// <summary>
        /// NetworkObjectId of the planet, which clients look up in SpawnedObjects to find the
        /// parent planet.
        /// </summary>
        private readonly NetworkVariable<ulong> netPlanetId = new NetworkVariable<ulong>(0, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Server);

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();

            // A tile index other than -1 means the server placed this object before this client
            // saw it spawn, so the state is rebuilt from the network variables.
            if (IsClient && netTileID.Value != -1)
                ReconstructLateJoin();
        }

        protected virtual void ReconstructLateJoin()
        {
            // float.MinValue is the marker that tells WaitAndSetParent to compute the scale
            // locally, because the variables carry no scale.
            float size = float.MinValue;
            StartCoroutine(WaitAndSetParent(netTileID.Value, netPlanetId.Value, transform.localPosition, transform.localRotation, size));
        }

        #endregion

        public void Initialize(TileContentID id)
        {
            _id = id;
        }

        public virtual void Place(PlacementContext ctx)
        {
            // A null context leaves the object unplaced and unspawned.
            if (ctx == null) return;

            OriginTile = ctx.Tile;

            if (ctx.Tile.Planet != null)
            {
                NetworkObject.SpawnWithObservers = false;
                        
                NetworkObject.Spawn();
                
                NetworkObject.TrySetParent(ctx.Tile.Planet.transform);
                // These values let a client that receives the object later rebuild the placement
                // in ReconstructLateJoin.
                netTileID.Value = ctx.Tile.Data.ID;
                netID.Value = _id;
                netPlanetId.Value = ctx.Tile.Planet.NetworkObjectId;
                netFacingNeighborIndex.Value = ctx.FacingNeighborIndex;
            }

            // A footprint from an earlier placement is dropped first, so GetScaleForTile works
            // the scale out from the new origin's footprint.
            Footprint = null;
            float scale = GetScaleForTile(OriginTile).x;
            // The footprint is stored as an array after the scale is computed, so later
            // GetScaleForTile calls reuse it instead of querying neighbors again.
            Footprint = ctx.Footprint.ToArray();

            transform.localPosition = ctx.Tile.LocalPosition;
            ScaleToTile(scale);

            // Rotation
            int neighborCount = ctx.Tile.Neighbors != null ? ctx.Tile.Neighbors.Count : 0;
            // The facing index wraps by the neighbor count, so index 7 on a 6-neighbor tile faces
            // neighbor 1; a negative index can stay negative, and RotateToNeighbor then uses the
            // tile's own rotation.
            int idx = neighborCount > 0 ? ctx.FacingNeighborIndex % neighborCount : 0;
            RotateToNeighbor(idx);

            // OnPlaced runs before the origin tile registers this content.
            OnPlaced(ctx);
            OriginTile.AddContent(this);

            // The final transform and scale are sent so clients do not recompute them; clients
            // still derive the footprint themselves.
            SetParentClientRpc(ctx.Tile.Data.ID, ctx.Tile.Planet.NetworkObjectId, transform.localPosition, transform.localRotation, scale);
        }

        protected virtual void ScaleToTile(float tileRadius)
        {
            // default: set transform.localScale to tileRadius in all axes
            transform.localScale = Vector3.one * tileRadius;
        }

        [Rpc(SendTo.NotServer)]
        private void SetParentClientRpc(int tileID, ulong planetId, Vector3 localPosition, Quaternion localRotation, float scale)
        {
            // The early return keeps the server from applying its own placement a second time.
            if (IsServer) return;
            StartCoroutine(WaitAndSetParent(tileID, planetId, localPosition, localRotation, scale));
        }

        private IEnumerator WaitAndSetParent(int tileID, ulong planetId, Vector3 localPosition, Quaternion localRotation, float scale)
        {
            NetworkPlanet planet;
            // Polls once per frame until the planet is spawned locally and holds tile tileID, so
            // tileID 40 needs at least 41 tiles; the loop stops quietly if this object is
            // destroyed while waiting.
            do
            {
                planet = NetworkManager.Singleton.SpawnManager.SpawnedObjects.TryGetValue(planetId, out var planetObject) ? planetObject.GetComponent<NetworkPlanet>() : null;
                if(this == null)
                    yield break;
                
                yield return null;
            }
            while (planet == null || planet.HexSphere.Tiles == null || planet.HexSphere.Tiles.Count() <= tileID);

            if (planet.HexSphere.TryGetTile(tileID, out var tile))
            {
                OriginTile = tile;
                var footprint = GetFootprintTiles(OriginTile);

                // Tiles that already hold this content are skipped, so a repeated RPC or a
                // late-join pass does not add it twice.
                foreach (var t in footprint)
                    if(!t.NetworkContents.Contains(this))
                        t.AddContent(this);

                Footprint = footprint.ToArray();

                // Check if scale is not assigned
                if (scale == float.MinValue)
                    scale = GetScaleForTile(OriginTile).x;

                transform.SetLocalPositionAndRotation(localPosition, localRotation);
                ScaleToTile(scale);

                // The server's context is not sent, so it is rebuilt from the replicated facing
                // index.
                OnPlaced(ReconstructPlacementContextClient());
            }
        }

        protected virtual PlacementContext ReconstructPlacementContextClient()
        {
            // Null while no origin tile is known.
            return OriginTile != null ? MakePlacementContext(OriginTile, netFacingNeighborIndex.Value) : null;
        }

        /// <summary>
        /// Returns the tiles that this content occupies
        /// </summary>
        public IEnumerable<HexTile> GetFootprintTiles(HexTile origin)
        {
            if (origin == null)
                yield break;

            yield return origin;

            // With FootprintSize 0 only the origin is yielded; otherwise the neighbors up to that
            // depth follow. The method is lazy, so the neighbor lookup happens on enumeration.
            if (FootprintSize > 0)
            {
                var tiles = origin.Planet.HexSphere.GetNeighborsWithinDepth(origin, FootprintSize).Keys;

                foreach (var tile in tiles)
                    yield return tile;
            }
        }

        public Vector3 GetScaleForTile(HexTile origin)
        {
            var footprint = Footprint ?? GetFootprintTiles(origin);

            // An empty footprint, such as an empty stored array, falls back to the origin tile's
            // radius.
            if (footprint == null || footprint.Any() == false)
                return Vector3.one * origin.GetRadius();

            // The scale reaches the far edge of the farthest tile: an origin of radius 1 plus a
            // neighbor 2 units away with radius 1 gives max(0+1, 2+1) = 3.
            float scale = footprint.Max(t => Vector3.Distance(origin.WorldPosition, t.WorldPosition) + t.GetRadius());

            return Vector3.one * scale;
        }

        /// <summary>
        /// How many tiles around this content are considered occupied
        /// </summary>
        public virtual int FootprintSize => 0;

        protected virtual void OnPlaced(PlacementContext ctx) { }

        /// <summary>
        /// Called when the content is removed
        /// </summary>
        public virtual void OnRemove() { }

        /// <summary>
        /// Called when a neighbouring tile's content is replaced
        /// </summary>
        public virtual void OnNeighborTileChanged(HexTile neighborTile) { }

        /// <summary>
        /// Rotate the content to face a neighbor index
        /// </summary>
        public virtual void RotateToNeighbor(int index)
        {
            // The index is stored even when there is no origin tile yet.
            FacingNeighborIndex = index;
            if (OriginTile == null) return;

            // Any out-of-range index, including -1, uses the tile's own world rotation.
            if (OriginTile.Neighbors != null && index >= 0 && index < OriginTile.Neighbors.Count)
            {
                var neighbor = OriginTile.Neighbors[index];
                var thisNormal = OriginTile.Normal;
                var dir = (neighbor.WorldPosition - OriginTile.WorldPosition).normalized;
                // Projecting onto the tile plane keeps the content's up along the tile normal; a
                // zero result leaves the rotation unchanged.
                dir = Vector3.ProjectOnPlane(dir, thisNormal).normalized;

                if (dir != Vector3.zero)
                    transform.rotation = Quaternion.LookRotation(dir, thisNormal);
            }
            else
            {
                transform.rotation = OriginTile.WorldRotation;
            }
        }

        public virtual PlacementContext MakePlacementContext(HexTile tile, int rotationIndex)
        {
            return new PlacementContext(tile, GetFootprintTiles(tile), this, rotationIndex);
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();

            OriginTile?.RemoveContent(this);

            // On clients WaitAndSetParent added this to every footprint tile, so they are cleared
            // too.
            if (!IsServer && Footprint != null)
                foreach (var t in Footprint)
                    t.RemoveContent(this);
        }
    }
}
