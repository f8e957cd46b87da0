using ZenleVia.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Self-referencing generic base. Static fields are per closed generic type, so each concrete
    /// TDatabase has its own instance, handle and loading task.
    /// </summary>
    public abstract class Database<TDatabase, TKey, TValue, TWrapper> : ScriptableObject
               where TDatabase : Database<TDatabase, TKey, TValue, TWrapper>
        where TWrapper : DatabaseValueWrapper<TValue>
    {
        [SerializeField]
        private bool shouldLoad = true;

        /// <summary>
        /// Sub-database assets loaded and merged into lookup by Initialize, in the order given
        /// here.
        /// </summary>
        protected abstract IEnumerable<AssetReference> SubDatabaseReferences { get; }

        /// <summary>
        /// The lookup dictionary for quick access to data by key.
        /// </summary>
        protected Dictionary<TKey, TValue> lookup;

        /// <summary>
        /// The handle for asynchronous loading operations.
        /// </summary>
        private static AsyncOperationHandle<TDatabase> handle;
        /// <summary>
        /// Shared by concurrent Load callers so only one Addressables load runs per database type.
        /// </summary>
        private static Task<TDatabase> loadingTask;
        /// <summary>
        /// The sub-database loads made by Initialize, released with this asset.
        /// </summary>
        private readonly List<AsyncOperationHandle<SubDatabase<TValue, TWrapper>>> subDatabaseHandles = new();

        /// <summary>
        /// Extracts a key from a value based on specific properties.
        /// </summary>
        protected abstract TKey GetKeyFromValue(TValue value);

        /// <summary>
        /// Singleton instance of the database.
        /// </summary>
        private static TDatabase _instance;
        public static TDatabase Instance
        {
            get
            {
                // Before Load completes, or after a failed or skipped load, this logs and returns
                // null.
                if (_instance == null)
                {
                    DLogger.LogDevError($"Instance of {typeof(TDatabase).Name} is not initialized. Call Load() first.");
                    return null;
                }

                return _instance;
            }
        }

        /// <summary>
        /// Returns all database values.
        /// </summary>
        public IReadOnlyList<TValue> AllData => new List<TValue>(lookup.Values);


        /// <summary>
        /// Should be called to initially load the database.
        /// </summary>
        /// <param name="addressableKey">The address where the database is located.</param>
        public static Task Load(string addressableKey)
        {
            // Once loaded, further Load calls complete immediately without touching Addressables.
            // While Initialize is still filling lookup, the pending task is returned below.
            if (_instance != null && (loadingTask == null || loadingTask.IsCompleted))
                return Task.FromResult(_instance);

            // A second caller during loading gets the same pending task rather than starting
            // another load.
            if (loadingTask != null)
                return loadingTask;

            loadingTask = LoadInternal(addressableKey);
            return loadingTask;
        }

        /// <summary>
        /// Releases the Addressables handle and clears the static instance when the asset is
        /// destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (handle.IsValid())
            {
                Addressables.Release(handle);
            }

            foreach (var subDatabaseHandle in subDatabaseHandles)
                Addressables.Release(subDatabaseHandle);
            subDatabaseHandles.Clear();

            _instance = null;
        }
        private static async Task<TDatabase> LoadInternal(string addressableKey)
        {
            handle = Addressables.LoadAssetAsync<TDatabase>(addressableKey);
            var db = await handle.Task;

            if (db == null)
            {
                // Cleared so that after a failed load a later Load call starts a fresh attempt.
                loadingTask = null;
                DLogger.LogDevError($"{typeof(TDatabase).Name} could not be loaded. Check the address: {addressableKey}");
                Addressables.Release(handle);
                return null;
            }

            // With shouldLoad off, the asset is released and Instance stays null; Load resolves to
            // null.
            if (db.shouldLoad)
            {
                // Set before Initialize finishes, so Instance is non-null while lookup is still
                // being filled; Load hands out the pending task until then.
                _instance = db;
                await db.Initialize();
                loadingTask = null;

                return _instance;
            }
            else
            {
                loadingTask = null;
                Addressables.Release(handle);
                return null;

            }
        }


        /// <summary>
        /// Grabs the corresponding value of the given key.
        /// </summary>
        public TValue GetData(TKey key)
        {
            // Before Initialize has run this returns default, which is null for reference values.
            if (lookup == null)
                return default;

            lookup.TryGetValue(key, out var data);
            return data;
        }

        /// <summary>
        /// Tries to get the corresponding value of the given key.
        /// </summary>
        /// <returns>True if the value was found, false otherwise.</returns>
        public bool TryGetData(TKey key, out TValue value)
        {
            value = default;
            if (lookup == null)
                return false;

            return lookup.TryGetValue(key, out value);
        }

        protected virtual async Task Initialize()
        {
            // Created only if a subclass has not assigned one already; RecipeDatabase relies on
            // this to supply its own comparer.
            if (lookup == null)
                lookup = new Dictionary<TKey, TValue>();

            var subDbTasks = new List<Task<SubDatabase<TValue, TWrapper>>>();
            foreach (var subDbRef in SubDatabaseReferences)
            {
                var handle = subDbRef.LoadAssetAsync<SubDatabase<TValue, TWrapper>>();
                subDatabaseHandles.Add(handle);
                subDbTasks.Add(handle.Task);
            }

            // Sub-databases load in parallel. The loop below still walks them in reference order,
            // so for a duplicate key the earlier sub-database's entry wins.
            await Task.WhenAll(subDbTasks);

            foreach (var subDbTask in subDbTasks)
            {
                // A sub-database that loads as null contributes nothing.
                if (subDbTask.Result == null)
                    continue;

                foreach (var entry in subDbTask.Result.Entries)
                {
                    TKey key = GetKeyFromValue(entry);

                    if (!lookup.ContainsKey(key))
                    {
                        lookup.Add(key, entry);
                    }
                    else
                    {
                        DLogger.LogDevWarning($"Duplicate key {key} found in {typeof(TDatabase).Name}. Entry skipped.");
                    }
                }
            }
        }

        private void OnDisable()
        {
            // Only the live instance clears the shared static state.
            if (_instance == this)
            {
                _instance = null;
                loadingTask = null;
            }

            if (lookup != null)
            {
                lookup.Clear();
                lookup = null;
            }
        }
    }
}
