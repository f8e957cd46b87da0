using ZenleVia.UnityUtils.Common;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// A derived class of <see cref="ItemData"/>, specifically for weapons. Holds essential information for weapons, 
    /// such as the damage, weapon AOE, <see cref="UIWizard"/> and <see cref="WorldWizard"/> visuals, Types of Audio,
    /// which acts as a data-driven system for the Audio side of the system. For more advanced Audio control, see
    /// <see cref="WeaponVisuals"/>.<br/><br/>
    /// For any <see cref="WorldWizard"/> visuals, only the <see cref="ItemData.worldModelPrefab"/> uses this. Any FX or
    /// SFX is saved for in modifications to the actual weapon gameObject.
    /// </summary>
    [Serializable]
    public class WeaponItemData : ItemData
    {
        #region Public Properties

        [Header("Weapon Properties")]
        [SerializeField, Range(1, 10)]
        private int damage = 1;
        public int Damage => damage;

        /// <summary>
        /// Measured in tile rings: 0 hits only the target tile, 1 adds its nearest neighbours.
        /// </summary>
        [SerializeField, Range(0, 5), Tooltip("0 = immediate tile, 1 = closest neighbors, etc")]
        private int weaponAOE;
        public int WeaponAOE => weaponAOE;

        [SerializeField, Range(0, 100)]
        private float projectileSpeed = 10f;
        public float ProjectileSpeed => projectileSpeed;


        [Space]
        [SerializeField, Tooltip("Whether or not the damage falls off on further neighbors. Minimum damage = 1")]
        private bool damageFalloff = true;
        public bool DamageFalloff => damageFalloff;

        /// <summary>
        /// Shown in details as a percentage: 0.25 displays as "25% per step".
        /// </summary>
        [SerializeField, Tooltip("The amount of falloff per step. Minimum damage = 1")]
        private float falloffStrength = 0.1f;
        public float FalloffStrength => falloffStrength;

        [Header("Weapon Visuals/FX")]
        [SerializeField]
        private GameObject projectilePrefab;
        public GameObject ProjectilePrefab => projectilePrefab;

        [SerializeField]
        private GameObject hitFXPrefab;
        public GameObject HitFXPrefab => hitFXPrefab;

        #endregion

        #region Audio
        [Header("Weapon Audio")]
        [SerializeField]
        private WeaponAudioMapping[] weaponAudioMappings = new WeaponAudioMapping[0];

        /// <summary>
        /// Several mappings can share a type; each call picks one of them at random. Returns null
        /// when none match; a mapping with no resource still counts and can be picked.
        /// </summary>
        public AudioResource GetAudioResource(WeaponAudioType audioType)
        {
            var resourcesOfType = new List<AudioResource>();

            foreach (var mapping in weaponAudioMappings)
            {
                if (mapping.resourceType == audioType)
                {
                    resourcesOfType.Add(mapping.audioResource);
                }
            }

            if (resourcesOfType.Count > 0)
            {
                return resourcesOfType.PickRandom();
            }

            return null;
        }

        [Serializable]
        public struct WeaponAudioMapping
        {
            public WeaponAudioType resourceType;
            public AudioResource audioResource;
        }

        public enum WeaponAudioType
        {
            Fire,
            Hit,
            Cancel
        }
        #endregion

        /// <summary>
        /// <b>DO NOT CALL THIS, <see cref="ItemDefinition"/>s CAN BE USED IN THE INSPECTOR TO SIMPLIFY ITEM CREATION.<br/>
        /// This exists only as an empty constructor; it is NOT even required; Serializable types don't need one;</b>
        /// </summary>
        public WeaponItemData()
        {
            // Must be empty, NOT used. Serializable types don't need empty constructors. 
            // Only need to worry if explicitly creating it (like weapons)
        }

        /// <summary>
        /// Creates an instance of an <see cref="WeaponItemData"/>;<br/>
        /// The <paramref name="id"/> must correspond to the corresponding <see cref="WeaponItemData"/> contained in the inspector in its database equal to this value.
        /// </summary>
        public WeaponItemData(ItemID id, string name, string description, Sprite icon, GameObject worldModelPrefab, int damage, int weaponAOE) 
            : base(ItemCategories.Weapon, id, name, description, icon, worldModelPrefab)
        {
            // Only damage and AOE come from the caller; projectile speed, falloff and strength
            // keep their defaults of 10, true and 0.1.
            this.damage = damage;
            this.weaponAOE = weaponAOE;
        }

        /// <summary>
        /// The falloff line is added only when DamageFalloff is on. The base class caches the list
        /// after the first call.
        /// </summary>
        protected override List<string> FormatDetails()
        {
            var details = new List<string>
            {
                $"Damage: {Damage}",
                $"AOE: {WeaponAOE}",
                $"Projectile Speed: {ProjectileSpeed}" //m/s
            };

            if (DamageFalloff)
            {
                details.Add($"Damage Falloff: {FalloffStrength * 100}% per step");
            }

            return details;
        }
    }
}
