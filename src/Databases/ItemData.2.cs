using ZenleVia.UnityUtils.Common.Attributes;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Static data for one item type: name, network ID, categories, text and icon, plus the tooltip
    /// text built from them.
    /// </summary>
    [Serializable]
    public class ItemData : ITooltipData
    {
        [Header("Identity")]
        [SerializeField] private string name;
        public string Name => name;

        [ReadOnlyField, SerializeField] private ItemID itemID;
        /// <summary>
        /// Only assembly-internal code can assign the ID; in the inspector it is read-only.
        /// </summary>
        public ItemID ItemID { get => itemID; internal set => itemID = value; }

        [Header("Info")]
        [SerializeField] private ItemCategories category;
        public ItemCategories Category => category;

        [SerializeField] [TextArea] private string description;
        public string RawDescription => description;

        [SerializeField] private Sprite icon;
        public Sprite Icon => icon;

        #region Formatted Properties

        /// <summary>
        /// Computed once per instance. A later change to name does not update it.
        /// </summary>
        [NonSerialized] private string _tmpSpriteName;

        /// <summary>
        /// Sprite_<Name>
        /// </summary>
        public string GetTMPSpriteAssetName() => _tmpSpriteName ??= $"Sprite_{Name}";

        /// <summary>
        /// The NonSerialized caches start empty after every load and are built on first read.
        /// </summary>
        [NonSerialized] private string _formattedDescription;
        [NonSerialized] private List<string> _formattedDetails;

        public string FormattedDescription
        {
            get
            {
                if (_formattedDescription == null)
                    _formattedDescription = FormatDescription();

                return _formattedDescription;
            }
        }

        public IReadOnlyList<string> FormattedDetails
        {
            get
            {
                if (_formattedDetails == null)
                    _formattedDetails = FormatAttributes();

                return _formattedDetails;
            }
        }

        #endregion

        public string Title => Name;

        /// <summary>
        /// Returns the raw text directly, not the cached FormattedDescription.
        /// </summary>
        public string Description => RawDescription;

        public IEnumerable<string> Details => FormattedDetails;

        private string FormatDescription()
        {
            return RawDescription;
        }

        private List<string> FormatAttributes()
        {
            List<string> lines = new List<string>();

            // GENERATED_ITEM_ATTRIBUTES_START

            // GENERATED_ITEM_ATTRIBUTES_END

            return lines;
        }
    }
}
