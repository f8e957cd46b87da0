/*
 * Serializable description of placeable tile content: identity, display text, category, icon,
 * delivery time, prefabs and placement costs. It also acts as tooltip data, with Title,
 * Description and Details mapped to the display name, the description and the cost lines. Derived
 * values are built lazily on first read and kept in non-serialized fields, so later reads reuse
 * them. These derived values are the costs as item stacks, the formatted description and the
 * formatted cost lines.
 */
using ZenleVia.UnityUtils.Common.Attributes;
using System;
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    [Serializable]
    public class TileContentData : ITooltipData
    {
        [Header("Identity")]
        [SerializeField, ReadOnlyField] private TileContentID id;
        /// <summary>
        /// The internal setter limits ID assignment to this assembly; outside code can only read
        /// it.
        /// </summary>
        public TileContentID ID { get => id; internal set => id = value; }
        [SerializeField] private string internalName;
        public string InternalName => internalName;

        [Header("Display")]
        [SerializeField] private string displayName;
        public string DisplayName => displayName;
        [SerializeField, TextArea] private string description;
        public string RawDescription => description;
        [SerializeField] private TileContentCategory category;
        public TileContentCategory Category => category;
        [SerializeField] private Sprite icon;
        public Sprite Icon => icon;
        [Header("Placement & Network")]
        [Tooltip("Time in seconds it take to deliver this building")]
        [SerializeField] private float deliveryTime = 5f;
        public float DeliveryTime => deliveryTime;
        [Tooltip("The actual object to spawn over the network")]
        [SerializeField] private NetworkTileContentBase prefab;
        public NetworkTileContentBase Prefab => prefab;
        [SerializeField] private GameObject dropPodPrefab;
        /// <summary>
        /// Falls back to the network prefab's GameObject when no drop pod prefab is set.
        /// </summary>
        public GameObject DropPodPrefab => dropPodPrefab != null ? dropPodPrefab : prefab.gameObject;
        [Tooltip("The transparent/hologram visual used while choosing location")]
        [SerializeField] private GameObject placementGhostPrefab;
        public GameObject PlacementGhostPrefab => placementGhostPrefab;
        [Tooltip("Resouce cost to place this building.")]
        [SerializeField] private InputItemEntry[] placementCosts = Array.Empty<InputItemEntry>();

        [Serializable]
        public struct InputItemEntry
        {
            public ItemDefinition itemDefinition;
            public int quantity;

            /// <summary>
            /// Turns an authored entry into a stack, mapping a missing item definition to
            /// ItemID.None while keeping the quantity. PlacementCosts relies on this conversion to
            /// fill its cache.
            /// </summary>
            static public implicit operator ItemStack(InputItemEntry entry) => new ItemStack(entry.itemDefinition != null ? entry.itemDefinition.Value.ItemID : ItemID.None, entry.quantity);
        }

        /// <summary>
        /// Filled on the first read of PlacementCosts and never refreshed, so later changes to
        /// placementCosts are not reflected.
        /// </summary>
        [NonSerialized] private ItemStack[] _cachedPlacementCosts;

        public IReadOnlyCollection<ItemStack> PlacementCosts
        {
            get
            {
                if (_cachedPlacementCosts == null)
                {
                    // Each entry goes through the implicit conversion. For example, an entry with
                    // no definition and quantity 3 becomes a stack of ItemID.None with quantity 3.
                    _cachedPlacementCosts = new ItemStack[placementCosts.Length];
                    for (int i = 0; i < placementCosts.Length; i++)
                        _cachedPlacementCosts[i] = placementCosts[i];
                }
                // Returns the same array instance on every call, typed as a read-only collection.
                return _cachedPlacementCosts;
            }
        }

        /// <summary>
        /// Caches for the tooltip text; like the cost cache, each is built once and is not
        /// serialized.
        /// </summary>
        [NonSerialized] private string _formattedDescription;
        [NonSerialized] private List<string> _formattedCosts;

        public string FormattedDescription
        {
            get
            {
                if (_formattedDescription == null)
                    _formattedDescription = FormatDescription();

                return _formattedDescription;
            }
        }

        public IReadOnlyList<string> FormattedCosts
        {
            get
            {
                if (_formattedCosts == null)
                    _formattedCosts = FormatCosts();

                return _formattedCosts;
            }
        }

        /// <summary>
        /// The ITooltipData members map onto the display name, the cached description and the
        /// cached cost lines.
        /// </summary>
        public string Title => DisplayName;

        public string Description => FormattedDescription;

        public IEnumerable<string> Details => FormattedCosts;

        /// <summary>
        /// Returns the raw description unchanged; FormattedDescription still caches the result.
        /// </summary>
        private string FormatDescription()
        {
            return RawDescription;
        }

        /// <summary>
        /// Builds one rich-text line per cost by looking each item ID up in the item database.
        /// Stacks whose ID has no data are skipped, so the list can be shorter than PlacementCosts.
        /// </summary>
        private List<string> FormatCosts()
        {
            List<string> lines = new List<string>();

            foreach (ItemStack stack in PlacementCosts)
            {
                ItemData itemData = ItemDatabase.Instance.GetData(stack.itemID);

                if (itemData != null)
                {
                    // A TextMeshPro sprite tag is followed by the bold item name and the quantity.
                    // For example, an item named Ore with quantity 4 gives the tag, then
                    // <b>Ore</b> x4.
                    string icon = $"<sprite name=\"{itemData.GetTMPSpriteAssetName()}\">";
                    lines.Add($"{icon} <b>{itemData.Name}</b> x{stack.quantity}");
                }
            }

            return lines;
        }
    }
}
