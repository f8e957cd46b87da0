/*
 * A ScriptableObject asset that holds a biome's gameplay, rendering, climate and generation
 * settings and exposes them read-only. Equality and hashing use the asset's name in lowercase, so
 * two assets whose names differ only in case count as the same biome. This matters wherever biomes
 * are used as dictionary keys, as they are during biome assignment.
 */
using System.Collections.ObjectModel;
using ZenleVia.PlanetFactory.HexSphere.Populators;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    [CreateAssetMenu(fileName = "BiomeDefinition", menuName = "PlanetFactory/Biome Definition")]
    public class BiomeDefinition : ScriptableObject
    {
        #region Inspector Fields

        [Header("Gameplay")]
        [Tooltip("Default health of tiles in this biome.")]
        [SerializeField] private int tileDefaultHealth = 3;
        
        [Tooltip("Is this biome damageable?")]
        [SerializeField] private bool isDamageable = true;
        
        [Header("Visualization")]
        [Tooltip("Material used for the submesh of this biome.")]
        [SerializeField] private Material surfaceMaterial;
        
        [Tooltip("Logic for populating this biome (Trees, Rocks, etc).")]
        [SerializeField] private BiomePopulator populator;
        
        [field: Header("Biome Conditions")]
        [field: SerializeField, Range(0f, 1f)] public float Temperature { get; private set; } = 0.5f;
        
        [field: SerializeField, Range(0f, 1f)] public float Moisture { get; private set; } = 0.5f;
        
        /// <summary>
        /// Multiplied by 4 and rounded to give the number of random seeds this biome gets, clamped
        /// to 1..12.
        /// </summary>
        [field: SerializeField, Range(0.1f, 2f)] public float Spread { get; private set; } = 1f;
        
        [Header("Generation")]
        [SerializeField] 
        private Vector2Int biomeHeightRange = new Vector2Int(1, 2);
        
        [Header("Constraints")]
        [SerializeField] 
        private BiomeDefinition[] allowedNeighbors;

        #endregion

        #region Properties

        public int TileDefaultHealth => tileDefaultHealth;
        
        public bool IsDamageable => isDamageable;
        
        public Material SurfaceMaterial => surfaceMaterial;
        
        public BiomePopulator Populator => populator;
        
        public Vector2Int BiomeHeightRange => biomeHeightRange;
        
        /// <summary>
        /// Builds a new read-only wrapper around the serialized array on every read, so callers
        /// can't modify the array through it.
        /// </summary>
        public ReadOnlyCollection<BiomeDefinition> AllowedNeighbors => new(allowedNeighbors);

        #endregion

        #region Private Fields

        private string _id;

        #endregion

        #region Internal Logic

        /// <summary>
        /// The lowercased name is cached on first read, so renaming the asset later does not change
        /// its identity.
        /// </summary>
        private string ID
        {
            get
            {
                if (string.IsNullOrEmpty(_id))
                    _id = name.ToLowerInvariant();
                return _id;
            }
        }

        /// <summary>
        /// Two definitions are equal when their lowercased names match, even if they are different
        /// asset instances.
        /// </summary>
        public override bool Equals(object other)
        {
            return other is BiomeDefinition d && d.ID == ID;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }

        #endregion
    }
}
