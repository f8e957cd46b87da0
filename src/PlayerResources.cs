using System;
using System.Collections.Generic;
using ZenleVia.PlanetFactory.Databases;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// The player's resource storage: one stack per item type, each holding at most
    /// capacityPerItem. The server changes it; the list replicates to the owner's UI.
    /// </summary>
    public class PlayerResources : NetworkBehaviour
    {
        [SerializeField] private int capacityPerItem = 999;
        [Tooltip("Given to the player when it spawns on the server.")]
        [SerializeField] private ItemStackDefinitionCollection startingResources;

        private readonly NetworkList<ItemStack> resources = new();

        public IEnumerable<ItemStack> Resources => resources;

        /// <summary>
        /// Raised with the new stack and the previous one whenever an item's stack changes.
        /// </summary>
        public event Action<ItemStack, ItemStack> OnResourcesChanged;

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            resources.OnListChanged += HandleListChanged;

            if (IsServer && startingResources != null)
            {
                foreach (ItemStack stack in startingResources.ItemStacks)
                    AddResource(stack.itemID, stack.quantity, out _);
            }
        }

        public override void OnNetworkDespawn()
        {
            base.OnNetworkDespawn();
            resources.OnListChanged -= HandleListChanged;
        }

        public bool HasResource(ItemID id, int quantity) => GetQuantity(id) >= quantity;

        public bool CanFitResource(ItemID id, int quantity) => GetQuantity(id) + quantity <= capacityPerItem;

        /// <summary>
        /// Adds as much as fits; <paramref name="notAdded"/> is the amount that did not. Returns false
        /// only for an invalid item or a quantity below 1 (nothing is done then).
        /// </summary>
        public bool AddResource(ItemID id, int quantity, out int notAdded)
        {
            notAdded = quantity;
            if (!id.IsValid() || quantity <= 0) return false;

            int current = GetQuantity(id);
            int added = Mathf.Min(quantity, capacityPerItem - current);
            notAdded = quantity - added;
            if (added > 0) SetQuantity(id, current + added);
            return true;
        }

        /// <summary>
        /// Takes the quantity of the item, or all there is when that is less.
        /// </summary>
        public void RemoveResource(ItemID id, int quantity)
        {
            int current = GetQuantity(id);
            if (current > 0 && quantity > 0)
                SetQuantity(id, Mathf.Max(0, current - quantity));
        }

        private int GetQuantity(ItemID id)
        {
            foreach (ItemStack stack in resources)
                if (stack.itemID == id) return stack.quantity;
            return 0;
        }

        private void SetQuantity(ItemID id, int quantity)
        {
            for (int i = 0; i < resources.Count; i++)
            {
                if (resources[i].itemID == id)
                {
                    resources[i] = new ItemStack(id, quantity);
                    return;
                }
            }
            resources.Add(new ItemStack(id, quantity));
        }

        private void HandleListChanged(NetworkListEvent<ItemStack> e)
        {
            OnResourcesChanged?.Invoke(e.Value, e.PreviousValue);
        }
    }
}
