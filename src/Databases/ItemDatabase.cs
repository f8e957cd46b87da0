/*
 * Holds every item loaded from the item sub-databases, keyed by ItemID, and adds case-insensitive
 * lookup by internal name. The base class fills lookup from the sub-database assets. The
 * Initialize override then builds the name-to-id and id-to-name maps from it, so name queries only
 * work after loading completes. RegisterItemData adds an entry to all three maps at runtime, and
 * GetUniqueItemID picks free ids from a caller-supplied set.
 */
using ZenleVia.Logging;
using ZenleVia.Util.UniTerminal;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "new ItemDatabase", menuName = "PlanetFactory/Databases/Items/ItemDatabase")]
    public class ItemDatabase : Database<ItemDatabase, ItemID, ItemData, ItemDefinition>
    {
        [SerializeField]
        private List<AssetReferenceT<ItemSubDatabase>> subDatabases;

        /// <summary>
        /// Ignores case, so "Iron_Ore" and "iron_ore" resolve to the same id.
        /// </summary>
        private Dictionary<string, ItemID> stringToId = new Dictionary<string, ItemID>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<ItemID, string> idToString = new Dictionary<ItemID, string>();

        protected override IEnumerable<AssetReference> SubDatabaseReferences => subDatabases;

        protected override ItemID GetKeyFromValue(ItemData value)
        {
            // A null entry yields key 0, the invalid id. The base class keeps the first such entry
            // and logs the rest as duplicates, which is why Initialize skips null values.
            return value?.ItemID ?? 0;
        }

        protected override async Task Initialize()
        {
            await base.Initialize();

            // Rebuilt after base.Initialize has filled lookup. When two items share an internal
            // name in any letter case, the one enumerated later wins in stringToId, while
            // idToString keeps one name per id.
            stringToId = new Dictionary<string, ItemID>(StringComparer.OrdinalIgnoreCase);
            idToString = new Dictionary<ItemID, string>();

            foreach (var itemData in lookup.Values)
            {
                if (itemData == null)
                    continue;

                stringToId[itemData.InternalItemName] = itemData.ItemID;
                idToString[itemData.ItemID] = itemData.InternalItemName;
            }

            DLogger.LogDev($"ItemDatabase initialized with {lookup.Count} items.");
        }

        public ItemData GetItemByName(string internalItemName)
        {
            if (stringToId != null && stringToId.TryGetValue(internalItemName, out var itemID))
            {
                return GetData(itemID);
            }

            return null;
        }

        public bool TryGetItemByName(string internalItemName, out ItemData itemData)
        {
            itemData = null;
            if (stringToId == null || lookup == null)
                return false;

            if (stringToId.TryGetValue(internalItemName, out var itemID))
            {
                return lookup.TryGetValue(itemID, out itemData);
            }
            return false;
        }

        /// <summary>
        /// Unknown ids give a readable placeholder: id 5 becomes "Unknown(5)".
        /// </summary>
        public string GetNameById(ItemID id)
        {
            if (idToString == null || !idToString.TryGetValue(id, out var name))
                return $"Unknown({id.ID})";

            return name;
        }

        public void RegisterItemData(ItemData itemData)
        {
            // Id 0 is ItemID.INVALID_ID and is rejected. Expects Initialize to have created
            // lookup.
            if (itemData == null || itemData.ItemID == 0)
            {
                DLogger.LogDevError($"Attempted to register invalid ItemData.");
                return;
            }

            // An already registered id keeps its first data; the new one is dropped instead of
            // overwriting it.
            if (lookup.ContainsKey(itemData.ItemID))
            {
                DLogger.LogDevWarning($"Item with ItemID {itemData.ItemID} is already registered.");
                return;
            }

            lookup[itemData.ItemID] = itemData;
            // An item made with the parameterised constructor has no internal name to look up.
            if (itemData.InternalItemName == null)
                return;

            stringToId[itemData.InternalItemName] = itemData.ItemID;
            idToString[itemData.ItemID] = itemData.InternalItemName;
        }

        [ConsoleCommand("ShowAllItems", "Displays a list of all items in the database.")]
        private static void ShowAllItemsPopupCommand()
        {
            string message = "All Items in Database:\n";
            // Reads the loaded singleton, so the command needs Load to have completed.
            foreach (var itemData in ItemDatabase.Instance.AllData)
            {
                message += $"- ID: {itemData.ItemID.ID}, Name: {itemData.Name}, Internal Name: {itemData.InternalItemName}, Categories: {itemData.Categories}, Max Stack Size: {itemData.MaxStackSize}\n";
            }

            PopupHelper.ShowPopup("Item Database", message);
        }


        /// <summary>
        /// Scans upward from 1 and returns the first id not in alreadyUsed, adding it to that set
        /// so repeated calls with the same set give distinct ids; for {1, 2, 4} it returns 3. 65535
        /// is never handed out, and 0, the invalid id, signals that none are left.
        /// </summary>
        public ushort GetUniqueItemID(HashSet<ushort> alreadyUsed)
        {
            for (ushort newId = 1; newId < ushort.MaxValue; newId++)
            {
                if (!alreadyUsed.Contains(newId))
                {
                    alreadyUsed.Add(newId);
                    return newId;
                }
            }

            DLogger.LogDevError("No available Item IDs left!");
            return 0;
        }
    }
}
