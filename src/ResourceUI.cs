using ZenleVia.PlanetFactory.Databases;
using ZenleVia.UnityUtils.Common.Attributes;
using System.Collections.Generic;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Manages displaying the player's resources and energy in the UI.
    /// Handles dynamically creating, updating, and formatting counters.
    /// </summary>
    public class ResourceUI : MonoBehaviour
    {
        [Header("References | Assets")]
        [SerializeField] private ResourceSlotUI resourceSlotPrefab; // Prefab used to display each resource

        [Header("References | Scene")]
        [SerializeField] private ResourceSlotUI energyCounter;      // UI element specifically for energy 
        [SerializeField] private RectTransform resourceSlotsParent; // Parent container for resource slots

        [Space]
        [InfoBox("Name of the energy icon name in the TMP sprite asset", InfoBoxAttribute.MessageSeverity.Info)]
        [SerializeField] private string energyIconName = "Energy";  // Sprite name used in TMPro for energy icon

        private PlayerResources playerResources;    // Reference to the player's resources
        private PlanetEnergy playerEnergy;          // Reference to the player's planet energy

        // Dictionary mapping ItemID to its corresponding UI slot for quick updates
        private readonly Dictionary<ItemID, ResourceSlotUI> resourceSlotLookup = new();

        /// <summary>
        /// Called when the scene starts. Subscribes to local player readiness event.
        /// </summary>
        private void Start()
        {
            // This subscribes in Start, so a local player that became ready before this runs is
            // not picked up.
            PlayerManager.Instance.OnLocalPlayerReady += OnLocalPlayerReady;
        }

        /// <summary>
        /// Called when the local player is ready. Connects to resource and energy systems and initializes UI.
        /// </summary>
        /// <param name="player">The local player's NetworkPlayer instance.</param>
        private void OnLocalPlayerReady(NetworkPlayer player)
        {
            // Old slots are cleared first so that a repeated ready event rebuilds the list instead
            // of duplicating it.
            Setup();

            // A previous player's handlers are removed before the new player's are added.
            if (playerResources != null) playerResources.OnResourcesChanged -= OnResourcesChanged;
            if (playerEnergy != null) playerEnergy.OnEnergyChanged -= UpdateEnergyUI;

            playerResources = player.PlayerResources;
            playerEnergy = player.PlayerPlanet.EnergyManager;

            // Subscribe to changes in resources and energy
            playerResources.OnResourcesChanged += OnResourcesChanged;
            playerEnergy.OnEnergyChanged += UpdateEnergyUI;

            // Initialize UI
            UpdateResourceUI();
            // The arguments are ignored, and the handler reads current values from playerEnergy.
            UpdateEnergyUI(0, 0);

            energyCounter.SetTooltipData(new SimpleTooltipData("Energy", "Your current net energy production. If this value is negative, your planet is consuming more energy than it produces, which may lead to machines shutting down if it reaches zero."));
        }

        /// <summary>
        /// Stops the player and the manager from calling into a destroyed UI.
        /// </summary>
        private void OnDestroy()
        {
            if (playerResources != null) playerResources.OnResourcesChanged -= OnResourcesChanged;
            if (playerEnergy != null) playerEnergy.OnEnergyChanged -= UpdateEnergyUI;
            if (PlayerManager.Instance != null) PlayerManager.Instance.OnLocalPlayerReady -= OnLocalPlayerReady;
        }

        /// <summary>
        /// Clears existing resource slots and dictionary for initialization.
        /// </summary>
        private void Setup()
        {
            // Destroy all previous resource slots
            for (int i = 0; i < resourceSlotsParent.childCount; i++)
            {
                Destroy(resourceSlotsParent.GetChild(i).gameObject);
            }
            resourceSlotLookup.Clear();
        }

        /// <summary>
        /// Called whenever a player's resources change. Updates existing slot or creates a new one.
        /// </summary>
        /// <param name="newStack">The new item stack after the change.</param>
        private void OnResourcesChanged(ItemStack newStack, ItemStack _)
        {
            // Get or create the UI slot for this item
            if (!resourceSlotLookup.TryGetValue(newStack.itemID, out ResourceSlotUI slot))
            {
                slot = CreateResourceSlot(newStack);
                resourceSlotLookup.Add(newStack.itemID, slot);
            }

            // Update the slot quantity
            slot.UpdateQuantity(newStack.quantity);
        }

        /// <summary>
        /// Updates all resource slots in the UI based on current player resources.
        /// </summary>
        private void UpdateResourceUI()
        {
            foreach (ItemStack stack in playerResources.Resources)
            {
                // The previous stack is unused by the handler, so default is passed.
                OnResourcesChanged(stack, default);
            }
        }

        /// <summary>
        /// Updates the energy UI counter, including color coding and formatted text, to display the player's current energy status in real time.
        /// </summary>
        /// <param name="_">Old energy value (unused).</param>
        /// <param name="__">New energy value (unused).</param>
        private void UpdateEnergyUI(float _, float __)
        {
            if (playerEnergy == null) return;

            float energyPerSecond = playerEnergy.CurrentEnergyPerSecond;    // Net energy per second
            float satisfaction = playerEnergy.SatisfactionRatio;            // 0-1 fraction of machines active

            // Determine color based on energy state
            Color textColor;
            string suffix = "";

            // A ±0.01 dead zone keeps tiny rounding noise from showing as a green gain or a red
            // deficit.
            if (energyPerSecond > 0.01f)
            {
                textColor = Color.green;
                suffix = "";
            }
            else if (energyPerSecond >= -0.01f && energyPerSecond <= 0.01f)
            {
                textColor = Color.white;
                suffix = "";
            }
            else // Negative energy
            {
                // The colour shifts from red at 0 satisfaction to yellow at 1, e.g. 0.5 gives
                // orange.
                textColor = Color.Lerp(Color.red, Color.yellow, satisfaction);

                // Show percentage of active machines
                if (satisfaction <= 0f)
                {
                    suffix = " (OFF)";
                    textColor = Color.red;
                }
                else
                {
                    // Satisfaction is shown as a whole percent, e.g. 0.456 becomes "(46%)".
                    suffix = $" ({(satisfaction * 100f):0}%)";
                }
            }

            // Format text for display
            string prefix = energyPerSecond > 0.01f ? "+" : "";
            string htmlCode = ColorUtility.ToHtmlStringRGB(textColor);
            string spriteTag = $"<sprite name=\"{energyIconName}\" tint=1>";
            // Example: 2.345 per second with satisfaction ignored renders as green "+2.3/s"; in
            // the dead zone, 0.004 renders white as "0.0/s".
            string formattedText = $"{spriteTag} <color=#{htmlCode}>{prefix}{energyPerSecond:F1}/s{suffix}</color>";

            energyCounter.SetText(formattedText);
        }

        /// <summary>
        /// Creates a new UI slot for displaying an item and its quantity.
        /// </summary>
        /// <param name="itemStack">The item stack to display in this slot.</param>
        /// <returns>The newly created ResourceSlotUI instance.</returns>
        private ResourceSlotUI CreateResourceSlot(ItemStack itemStack)
        {
            ResourceSlotUI newSlot = Instantiate(resourceSlotPrefab);
            // Passing false keeps the prefab's local layout values instead of preserving its world
            // position under the new parent.
            newSlot.transform.SetParent(resourceSlotsParent, false);

            // Add item visuals
            ItemData itemData = ItemDatabase.Instance.GetData(itemStack.itemID);
            Sprite sprite = itemData.Icon;

            newSlot.SetItem(itemData);

            // Set initial quantity
            newSlot.UpdateQuantity(itemStack.quantity);

            // Force UI update
            Canvas.ForceUpdateCanvases();
            LayoutRebuilder.ForceRebuildLayoutImmediate(resourceSlotsParent);

            return newSlot;
        }
    }
}
