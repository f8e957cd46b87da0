using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using ZenleVia.Logging;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Database of items keyed by ItemID, plus name and ID maps built after load.
    /// </summary>
    [CreateAssetMenu(fileName = "new ItemDatabase", menuName = "PlanetFactory/Databases/Items/ItemDatabase")]
    public class ItemDatabase : Database<ItemDatabase, ItemID, ItemData, ItemDefinition>
    {
        [SerializeField] private List<AssetReferenceT<ItemSubDatabase>> subDatabases;

        protected override IEnumerable<AssetReference> SubDatabaseReferences => subDatabases;

        /// <summary>
        /// Item names are looked up without regard to case.
        /// </summary>
        private Dictionary<string, ItemID> stringToId = new Dictionary<string, ItemID>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<ItemID, string> idToString = new Dictionary<ItemID, string>();

        protected override ItemID GetKeyFromValue(ItemData value)
        {
            // A null value maps to default, which is ItemID 0, the invalid ID.
            return value != null ? value.ItemID : default;
        }

        protected override async Task Initialize()
        {
            // The maps are filled from lookup, so the base load has to finish first.
            await base.Initialize();

            foreach (var data in lookup.Values)
            {
                if (data == null) continue;

                // On a duplicate name or ID the first entry wins; later ones are logged and left
                // out of the maps, though they still count in lookup.Count.
                if (stringToId.ContainsKey(data.Name))
                {
                    DLogger.LogDevWarning($"Duplicate item internal name found: {data.Name}");
                    continue;
                }

                if (idToString.ContainsKey(data.ItemID))
                {
                    DLogger.LogDevWarning($"Duplicate item ID found: {data.ItemID} ({data.Name})");
                    continue;
                }

                stringToId[data.Name] = data.ItemID;
                idToString[data.ItemID] = data.Name;
            }

            DLogger.LogDev($"Initialized ItemDatabase with {lookup.Count} entries.");
        }
    }
}
