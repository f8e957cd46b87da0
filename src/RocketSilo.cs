/*
 * Structure that stores accepted rocket items, up to rocketCapacity units in total, as a
 * NetworkList of stacks and hands them out to callers. The accepted item IDs are built from the
 * serialized definitions on server spawn, or on the first PushItem or CanAcceptItem call if that
 * comes earlier. PushItem appends a new stack for each push instead of merging, so the list can
 * hold several stacks of one item. TryGetRockets and RemoveRockets act only on the first matching
 * stack.
 */
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using System;
using System.Linq;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class RocketSilo : IOStructure
    {
        [SerializeField] private int rocketCapacity = 10;
        [SerializeField] private ItemDefinition[] acceptedItems;

        private ItemID[] acceptedItemIds;
        /// <summary>
        /// One entry per accepted push; through PushItem, their quantities together stay within
        /// rocketCapacity.
        /// </summary>
        private NetworkList<ItemStack> storedRockets = new NetworkList<ItemStack>();

        public override int InputTileCount => 6;
        public override int OutputTileCount => 0;

        private int GetTotalStoredRockets()
        {
            int total = 0;
            foreach (var stack in storedRockets)
                total += stack.quantity;
            return total;
        }

        public override void OnNetworkSpawn()
        {
            base.OnNetworkSpawn();
            if (!IsServer) return;

            SetupAcceptedItems();
        }

        public override ItemStack PushItem(ItemStack incomingStack)
        {
            if (acceptedItemIds == null)
                SetupAcceptedItems();

            // An unaccepted item comes back unchanged, which tells the caller nothing was taken.
            if (Array.IndexOf(acceptedItemIds, incomingStack.itemID) < 0)
                return incomingStack;

            int space = rocketCapacity - GetTotalStoredRockets();
            if (space <= 0)
                return incomingStack;

            // E.g. capacity 10 with 7 stored leaves space 3; a push of 5 stores 3 and returns a
            // stack of 2.
            int toAdd = Math.Min(incomingStack.quantity, space);

            if (toAdd > 0)
            {
                storedRockets.Add(new ItemStack
                {
                    itemID = incomingStack.itemID,
                    quantity = toAdd
                });
            }

            int remaining = incomingStack.quantity - toAdd;
            if (remaining > 0)
            {
                return new ItemStack
                {
                    itemID = incomingStack.itemID,
                    quantity = remaining
                };
            }

            return ItemStack.Empty();
        }

        protected override bool CanAcceptItem(ItemData itemData)
        {
            if (acceptedItemIds == null)
                SetupAcceptedItems();
            return Array.IndexOf(acceptedItemIds, itemData.ItemID) >= 0;
        }

        private void SetupAcceptedItems()
        {
            if (acceptedItems == null || acceptedItems.Length == 0)
            {
                acceptedItemIds = Array.Empty<ItemID>();
                return;
            }

            acceptedItemIds = new ItemID[acceptedItems.Length];
            for (int i = 0; i < acceptedItems.Length; i++)
                acceptedItemIds[i] = acceptedItems[i].ItemID;
        }

        /// <summary>
        /// Reports only the first stack with this ID, so its quantity can be less than the silo's
        /// total of that item.
        /// </summary>
        public bool TryGetRockets(ItemID id, out ItemStack rockets)
        {
            rockets = ItemStack.Empty();
            for (int i = 0; i < storedRockets.Count; i++)
            {
                ItemStack stack = storedRockets[i];
                if (stack.itemID.Equals(id))
                {
                    rockets = storedRockets[i];
                    return true;
                }
            }
            return false;
        }

        public void RemoveRockets(ItemID id, int quantity)
        {
            for (int i = 0; i < storedRockets.Count; i++)
            {
                ItemStack stack = storedRockets[i];
                if (stack.itemID.Equals(id))
                {
                    // Only the first matching stack is reduced. Asking for more than it holds
                    // removes that stack and takes nothing from later ones; e.g. a stack of 3 with
                    // 5 requested is removed outright.
                    int newQuantity = storedRockets[i].quantity - quantity;
                    if (newQuantity > 0)
                    {
                        storedRockets[i] = new ItemStack
                        {
                            itemID = id,
                            quantity = newQuantity
                        };
                    }
                    else storedRockets.RemoveAt(i);
                    return;
                }
            }
        }
    }
}
