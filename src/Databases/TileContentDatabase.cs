/*
 * Database of tile content keyed by TileContentID, filled from addressable sub-database assets
 * through the generic Database base. Once base initialization has filled lookup, two name maps are
 * built from it. One maps internal name to ID, ignoring case, and the other maps ID back to
 * internal name. Lookup by name and reverse lookup read these maps, and RegisterStructureData adds
 * runtime entries to lookup and to both maps.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using ZenleVia.Logging;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "new StructureDatabase", menuName = "PlanetFactory/Databases/Structures/StructureDatabase")]
    public class TileContentDatabase : Database<TileContentDatabase, TileContentID, TileContentData, TileContentDefinition>
    {
        [SerializeField] private List<AssetReferenceT<TileContentSubdatabase>> subDatabases;

        protected override IEnumerable<AssetReference> SubDatabaseReferences => subDatabases;

        private Dictionary<string, TileContentID> stringToId = new Dictionary<string, TileContentID>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<TileContentID, string> idToString = new Dictionary<TileContentID, string>();

        /// <summary>
        /// A null entry is keyed by the invalid ID 0.
        /// </summary>
        protected override TileContentID GetKeyFromValue(TileContentData value) => value?.ID ?? new TileContentID(TileContentID.INVALID_ID);

        protected override async Task Initialize()
        {
            // Base initialization must run first because it fills lookup, and the name maps are
            // built from lookup.
            await base.Initialize();

            // The maps are replaced rather than cleared, so repeated initialization keeps no
            // earlier name entries.
            stringToId = new Dictionary<string, TileContentID>(StringComparer.OrdinalIgnoreCase);
            idToString = new Dictionary<TileContentID, string>();

            foreach (var data in lookup.Values)
            {
                if (data == null) continue;

                // Names compare case-insensitively, so when two entries share a name such as Drill
                // and drill, the later one wins in stringToId.
                stringToId[data.InternalName] = data.ID;
                idToString[data.ID] = data.InternalName;
            }

            DLogger.LogDev($"Initialized TileContentDatabase with {lookup.Count} entries.");
        }

        public TileContentData GetStructureByID(TileContentID id) => GetData(id);

        public bool TryGetStructureByString(string internalName, out TileContentData data)
        {
            data = null;

            if (stringToId == null || lookup == null)
                return false;

            // The name must resolve to an ID, and that ID must still be present in lookup.
            if (stringToId.TryGetValue(internalName, out TileContentID id))
                return lookup.TryGetValue(id, out data);

            return false;
        }

        /// <summary>
        /// An unknown ID yields a placeholder such as UnknownStruct(12) instead of null.
        /// </summary>
        public string GetNameById(TileContentID id) => idToString != null && idToString.TryGetValue(id, out string name) ? name : $"UnknownStruct({id.ID})";

        /// <summary>
        /// Rejects null data or the invalid ID with an error log, and an already registered ID with
        /// a warning; neither case changes any map. Otherwise the entry goes into lookup and both
        /// name maps, and its name can replace an existing name mapping.
        /// </summary>
        public void RegisterStructureData(TileContentData data)
        {
            if (data == null || data.ID == new TileContentID(TileContentID.INVALID_ID))
            {
                DLogger.LogDevError("Attempted to register invalid StructureData.");
                return;
            }

            if (lookup.ContainsKey(data.ID))
            {
                DLogger.LogDevWarning($"Structure with ID {data.ID} is already registered.");
                return;
            }

            lookup[data.ID] = data;
            stringToId[data.InternalName] = data.ID;
            idToString[data.ID] = data.InternalName;
        }
    }
}
