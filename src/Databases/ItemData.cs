using ZenleVia.Logging;
using ZenleVia.UnityUtils.Common.Attributes;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// A base class for all item data types/structs in the game.<br/>
    /// It can't be created directly in the inspector with <code>[CreateAssetMenu]</code>, will need to create a new class
    /// with this as the base class, then define the attribute in the new class. See <seealso cref="WeaponItemData"/> for an example.
    /// <br/> Derived classes will have access to the most common properties, but can add on their own. 
    /// For advanced code, <see cref="ItemDefinition"/> will be the wrapper for this.
    /// <br/>
    /// For visuals associated with this class, see: <br/>
    /// <code><see cref="WorldWizard"/> for in-world GameObject visuals (see <seealso cref="ItemPreview"/>).</code><br/>
    /// <code><see cref="UIWizard"/> for 2D/3D related visuals within the GUI. (just make one with the <code>[CreateAssetMenu]</code> attribute based on a <see cref="ScriptableObject"/> derived type.</code>
    /// </summary>
    [Serializable]
    public partial class ItemData : ITooltipData
    {
        /// <summary>
        /// Stays 0 (ItemID.INVALID_ID) until an id is assigned through the internal ItemID setter.
        /// </summary>
        [SerializeField, ReadOnlyField]
        private ItemID id = 0;

        [SerializeField]
        [Tooltip("Unique ID for commands (e.g. 'iron_ore'). Auto-formatted.")]
        private string internalItemName;

        /// <summary>
        /// Built on first read and never saved with the asset.
        /// </summary>
        [NonSerialized]
        private string _formattedDescription;

        [NonSerialized]
        private List<string> _formattedDetails;

        #region Public Properties
        /// <summary>
        /// Should not be set manually. Called from <see cref="ItemDatabase"/>.
        /// </summary>
        public ItemID ItemID { get => id; internal set => id = value; }

        public string InternalItemName => internalItemName;

        [Header("Item Properties")]
        [SerializeField]
        private ItemCategories itemCategories;
        public ItemCategories Categories => itemCategories;

        [SerializeField]
        private int maxStackSize = 10;
        public int MaxStackSize => maxStackSize;


        [SerializeField]
        private string name;
        public string Name => name;

        [SerializeField, TextArea]
        private string description;
        public string RawDescription => description;

        [Header("Visuals/FX")]
        [SerializeField]
        private Sprite icon;
        public Sprite Icon => icon;

        [SerializeField]
        private GameObject worldModelPrefab;
        public GameObject WorldModelPrefab => worldModelPrefab;
        #endregion

        #region Tooltip Interfaces
        public string FormattedDescription
        {
            get
            {
                // A null result from FormatDescription is not cached and is recomputed on the next
                // read.
                if (_formattedDescription == null)
                {
                    _formattedDescription = FormatDescription();
                }
                return _formattedDescription;
            }
        }

        public IReadOnlyList<string> FormattedDetails
        {
            get
            {
                if (_formattedDetails == null)
                {
                    // FormatDetails runs once per instance; later reads return the same list.
                    _formattedDetails = FormatDetails();
                }
                return _formattedDetails;
            }
        }
        #endregion

        #region ITooltipData Implementation
        /// <summary>
        /// ITooltipData members forward to the cached values, so tooltips and previews share one
        /// formatting pass.
        /// </summary>
        public string Title => Name;
        public string Description => FormattedDescription;
        public IEnumerable<string> Details => FormattedDetails;
        #endregion

        /// <summary>
        /// <b>DO NOT CALL THIS, <see cref="ItemDefinition"/>s CAN BE USED IN THE INSPECTOR TO SIMPLIFY ITEM CREATION.<br/>
        /// This exists only as an empty constructor.</b>
        /// </summary>
        public ItemData()
        {
            // Leaves the item invalid until the database assigns an id.
            id = 0;
        }

        /// <summary>
        /// Creates an instance of an <see cref="ItemData"/>;<br/>
        /// The <paramref name="id"/> must correspond to the corresponding <see cref="ItemData"/> contained in the inspector in its database equal to this value.
        /// </summary>
        public ItemData(ItemCategories type, ItemID id, string name, string description, Sprite icon, GameObject worldModelPrefab)
        {
            // internalItemName is not set here and stays null; maxStackSize keeps its default of
            // 10.
            itemCategories = type;
            this.id = id;
            this.name = name;
            this.description = description;
            this.icon = icon;
            this.worldModelPrefab = worldModelPrefab;
        }

        /// <summary>
        /// Returns the description of this item. This is used for both the item preview and the tooltip.
        /// Override this method to change the formatting of the description.
        /// </summary>
        protected virtual string FormatDescription()
        {
            return RawDescription;
        }

        /// <summary>
        /// Returns the formatted details of this item. This is used for both the item preview and the tooltip.
        /// Override this method to change the formatting of the details.
        /// </summary>
        protected virtual List<string> FormatDetails()
        {
            return new List<string>();
        }

        /// <summary>
        /// Requires an icon; the sprite's name is used as the TextMeshPro sprite asset name.
        /// </summary>
        public string GetTMPSpriteAssetName() => icon.name;
    }
}
