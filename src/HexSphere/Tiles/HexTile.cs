using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere.Tiles
{
    /// <summary>
    /// Represents a single tile on the planet surface, providing access to tile data such as position, rotation, elevation,
    /// content, and neighboring tiles.
    /// </summary>
    /// <remarks>HexTile encapsulates all data and operations related to an individual tile on a planet with a
    /// hexagonal or custom tiling system. It enables querying and managing tile content, state, and adjacency, supporting
    /// gameplay and procedural generation. Additional properties include pivot position, rotation, radius, elevation
    /// values, and descriptive information. Tile contents may be marked as destroyed or available for gameplay updates.
    /// The class does not implement thread safety; callers should synchronize access if using from multiple threads. For
    /// advanced scenarios, consider subclassing HexTile to provide custom behaviors or tracking state changes.</remarks>
    public class HexTile
    {
        /// <summary>
        /// Stays null until InitializeState runs; the content properties throw if read before that.
        /// </summary>
        private TileContentBucket _contentBucket;

        /// <summary>
		/// Raw tile data (position, raw elevation, noise values, etc).
		/// </summary>
		public TileData Data { get; private set; }


        /// <summary>
        /// Reference to the owning NetworkPlanet instance
        /// </summary>
        public NetworkPlanet Planet { get; private set; }

        /// <summary>
        /// Returns if this tile has been destroyed or not.
        /// </summary>
        public bool IsDestroyed
        {
            // Forward this to the tile state
            // This way theres only one source of truth
            get => GetState().IsDestroyed;
            // The write goes to the planet's state system, the single source of truth. OnDestroyed
            // then runs on every assignment, including false or an unchanged value.
            set
            {
                Planet.StateSystem.SetDestroyed(Data.ID, value);
                this.OnDestroyed();
            }
            
        }

        /// <summary>
        /// Local position relative to planet (center + normal * height).
        /// </summary>
        public Vector3 LocalPosition { get; private set; }

        /// <summary>
        /// Returns the local rotation of this tile
        /// </summary>
        public Quaternion LocalRotation { get; private set; }

        /// <summary>
        /// World position (applies planet's transform).
        /// </summary>
        public Vector3 WorldPosition => Planet.transform.TransformPoint(LocalPosition);

        /// <summary>
        /// Returns the world rotation of this tile
        /// </summary>
        public Quaternion WorldRotation => Planet.transform.rotation * LocalRotation;

        /// <summary>
        /// Normal vector pointing away from planet center.
        /// </summary>
        public Vector3 Normal => Planet.transform.TransformDirection(LocalPosition.normalized);

        /// <summary>
        /// Returns a read only collection of this tiles neighbors
        /// </summary>
        public ReadOnlyCollection<HexTile> Neighbors => Array.AsReadOnly<HexTile>(_neighbors);

        /// <summary>
        /// Live view of networked contents. 
        /// </summary>
        public IReadOnlyList<INetworkedTileContent> NetworkContents => _contentBucket.NetworkedContents;

        /// <summary>
        /// Live view of local contents. 
        /// </summary>
        public IReadOnlyList<ITileContent> LocalContents => _contentBucket.LocalContents;


        /// <summary>
        /// Live view of all local and networked contents. 
        /// </summary>
        public IEnumerable<ITileContent> AllContents => _contentBucket.AllContents;

        public bool HasContent => !_contentBucket.IsEmpty;

        // Neighbors is a live view of the planet's neighbor array
        private HexTile[] _neighbors = Array.Empty<HexTile>();

        /// <summary>
        /// Only Data is read during construction; Planet is needed later for the world-space
        /// properties and the state calls.
        /// </summary>
        public HexTile(TileData data, NetworkPlanet planet)
        {
            this.Data = data;
            this.Planet = planet;
            this.RecalculateTransform();
        }

        /// <summary>
        /// Called right after all tiles are created to give this tile its local content store
        /// </summary>
        public void InitializeState(TileContentBucket bucket) 
            => this._contentBucket = bucket;

        /// <summary>
        /// Returns this tiles TileState. (Should ONLY be used internally, for contents and stuff to query)
        /// </summary>
        public TileState GetState() 
            => this.Planet.StateSystem.GetTileState(Data.ID);

        /// <summary>
        /// Override this for subclassed HexTiles to use as an event method for when tile state changes to destroyed
        /// </summary>
        protected virtual void OnDestroyed() { }

        /// <summary>
        /// Keeps the direction of CenterPosition and adds Height to its length, e.g. magnitude 10
        /// with Height 0.5 gives 10.5. Rotation maps local up onto the outward normal. Call again
        /// after Height changes.
        /// </summary>
        public void RecalculateTransform()
        {
            float totalElevation = this.Data.CenterPosition.magnitude + this.Data.Height;
            this.LocalPosition = this.Data.CenterPosition.normalized * totalElevation;
            this.LocalRotation = Quaternion.FromToRotation(Vector3.up, this.Data.CenterPosition.normalized);
        }

        /// <summary>
        /// Null becomes an empty array so Neighbors is never null.
        /// </summary>
        public void SetNeighbors(HexTile[] neighborTiles) =>
            this._neighbors = neighborTiles ?? Array.Empty<HexTile>();

        // Radius for an hex-like tile sphere == distance from center to corner.
        // If you instead use cubed/other tile shape you could adjust this.
        public float GetRadius()
        {
            // fall back to a small non-zero if data is incomplete
            if (this.Data.CornerVertices == null || this.Data.CornerVertices.Count == 0)
                return 1f;

            // The distance between center and a corner equals approximate radius
            return Vector3.Distance(this.Data.CenterPosition, this.Data.CornerVertices[0]);
        }

        /// <summary>
        /// Validate whether this tile can host the given content.
        /// Returns (true,null) on success or (false, reason) on failure.
        /// </summary>
        public (bool ok, string reason) CanHoldContent(ITileContent content)
        {
            // Checks with rotation 0, so rules that depend on rotation may answer differently for
            // a rotated placement.
            if (content == null) return (false, "Content is null");

            // Create a temporary placement context to query rules. Rotation 0 by default.
            var ctx = new PlacementContext(
                Tile: this,
                Footprint: content.Footprint,
                Content: content,
                FacingNeighborIndex: 0
            );

            return content.PlacementProfile.CanPlace(ctx);
        }

        /// <summary>
        /// Adds content to this tile.
        /// Automatically replicates if the content is a networked content, only adding locally if its local content
        /// </summary>
        public void AddContent(ITileContent c)
        {

            // if networked, replicate to server first
            if (c is INetworkedTileContent networked)
                this.Planet.StateSystem.AddContent(c.Footprint, networked);

            // Runs for networked content too, so it is attached to the local store as well after
            // the state-system call.
            this.Planet.StateSystem.AttachLocalContent(this.Data.ID, c);
        }

        /// <summary>
        /// Removes content from this tile. Automatically replicates if the content is a networked content,
        /// only removing locally if its local content
        /// </summary>
        public void RemoveContent(ITileContent c)
        {
            // if networked, replicate to server first
            if (c is INetworkedTileContent networked)
                this.Planet.StateSystem.RemoveContent(c.Footprint, networked);

            // As in AddContent, the local removal runs for both kinds of content.
            this.Planet.StateSystem.RemoveLocalContent(this.Data.ID, c);
        }

        /// <summary>
        /// Gets the first content of the given type, returning it and true if found or null and false otherwise.
        /// </summary>
        public bool GetFirstContentOfType<T>(out T content) where T : class
        {
            // Returns the first match in AllContents order.
            foreach (var c in this.AllContents)
            {
                if (c is T match)
                {
                    content = match;
                    return true;
                }
            }
            content = null;
            return false;
        }

        /// <summary>
        /// Gets all of the content of the given type on this tile
        /// </summary>
        public IEnumerable<T> GetContentsOfType<T>() where T : class
        {
            // Deferred; the live content view is read only when the result is enumerated.
            foreach (var c in this.AllContents)
            {
                if (c is T match)
                    yield return match;
            }
        }

        /// <summary>
        /// Gets all of the contents of type T for use in a non-allocating way
        /// </summary>
        public int GetContentsOfType<T>(List<T> results) where T : class
        {
            // Clears the caller's list first. The return value is the number of matches.
            results.Clear();
            foreach (var c in AllContents)
            {
                if (c is T match)
                    results.Add(match);
            }
            return results.Count;
        }
    }
}
