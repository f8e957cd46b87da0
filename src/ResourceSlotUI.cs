using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// UI component for displaying a resource item and its quantity.
    /// </summary>
    public class ResourceSlotUI : MonoBehaviour, IHoverTooltipProvider
    {
        [SerializeField] private TMP_Text quantityText;     // Text element to display item quantity

        private ItemData itemData;  // Data of the item this slot represents
        public ITooltipData TooltipData { get; private set; } = null;

        /// <summary>
        /// Sets the item this slot represents and updates its tooltip.
        /// </summary>
        /// <param name="itemData">The item data to assign to this slot.</param>
        public void SetItem(ItemData itemData)
        {
            // The tooltip comes from the item data itself, so ItemData is expected to act as
            // ITooltipData.
            this.itemData = itemData;
            SetTooltipData(itemData);
        }

        public void SetTooltipData(ITooltipData data)
        {
            TooltipData = data;
        }

        /// <summary>
        /// Updates the displayed quantity for the item.
        /// </summary>
        /// <param name="newQuantity">The new quantity to display.</param>
        public void UpdateQuantity(int newQuantity)
        {
            // Without item data there is no sprite name, so the update is skipped with a warning.
            if (itemData == null)
            {
                DLogger.LogDevWarning("ResourceSlotUI has no item data assigned.", this);
                return;
            }

            // tint=1 makes the sprite take the text colour.
            string spriteTag = $"<sprite name=\"{itemData.GetTMPSpriteAssetName()}\" tint=1>";
            quantityText.text = $"{spriteTag} {newQuantity}";
        }

        /// <summary>
        /// This overwrites the text with no icon, which is how the energy counter supplies its own
        /// formatted string.
        /// </summary>
        public void SetText(string text)
        {
            quantityText.text = text;
        }
    }
}
