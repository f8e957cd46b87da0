/*
 * Stores recipes keyed by their input item ids, so a set of inputs finds its recipe in any order.
 * Keys are sorted id arrays compared by content through ItemIDArrayComparer. Initialize installs
 * that comparer, lets the base class fill lookup from the recipe sub-databases, then drops recipes
 * without inputs or with an invalid output.
 */
using ZenleVia.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "new RecipeDatabase", menuName = "PlanetFactory/Databases/Recipes/RecipeDatabase")]
    public class RecipeDatabase : Database<RecipeDatabase, ItemID[], Recipe, RecipeDefinition>
    {
        [SerializeField]
        private List<AssetReferenceT<RecipeSubDatabase>> subDatabases;

        protected override IEnumerable<AssetReference> SubDatabaseReferences => subDatabases;

        protected override ItemID[] GetKeyFromValue(Recipe value)
        {
            if (value.inputItems != null)
            {
                // Only ids form the key, sorted numerically, and repeats are kept: inputs 7 and 3
                // give [3, 7], while 3, 3, 7 give the different key [3, 3, 7].
                return value.inputItems.Select(x => x.itemID).OrderBy(id => (ushort)id).ToArray();
            }
            return System.Array.Empty<ItemID>();
        }

        protected override async Task Initialize()
        {
            // Must come before base.Initialize, which only creates a dictionary when lookup is
            // null. A default dictionary would compare arrays by reference, and no lookup would
            // ever match.
            lookup = new Dictionary<ItemID[], Recipe>(new ItemIDArrayComparer());
            await base.Initialize();
            ValidateRecipes();

            DLogger.LogDev($"RecipeDatabase initialized with {lookup.Count} recipes.");
        }

        protected void ValidateRecipes()
        {
            List<ItemID[]>invalidRecipeKeys = new List<ItemID[]>();

            foreach (var recipePair in lookup)
            {
                var recipe = recipePair.Value;

                if (recipe.inputItems == null || recipe.inputItems.Length == 0)
                {
                    DLogger.LogDevError($"RecipeDefinition '{recipe}' has no input items defined.");
                    invalidRecipeKeys.Add(GetKeyFromValue(recipe));
                }

                if (recipe.outputItem.itemID == ItemID.INVALID_ID)
                {
                    DLogger.LogDevError($"RecipeDefinition '{recipe}' has an invalid output item defined.");
                    invalidRecipeKeys.Add(GetKeyFromValue(recipe));
                }
            }

            // Removal waits until after the loop because changing a Dictionary while enumerating
            // it throws.
            foreach (var key in invalidRecipeKeys)
            {
                lookup.Remove(key);
            }
        }

        public bool TryGetRecipe(ItemID[] inputIDs, out Recipe recipe)
        {
            if (lookup == null)
            {
                DLogger.LogDevWarning("RecipeDatabase accessed before initialization.");
                recipe = default;
                return false;
            }

            // Invalid ids are dropped before sorting, so [7, 0, 3] looks up [3, 7].
            var sortedIDs = inputIDs.Where(id => id != ItemID.INVALID_ID).OrderBy(id => (ushort) id).ToArray();

            return lookup.TryGetValue(sortedIDs, out recipe);
        }

        public class ItemIDArrayComparer : IEqualityComparer<ItemID[]>
        {
            public bool Equals(ItemID[] x, ItemID[] y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x == null || y == null) return false;
                if (x.Length != y.Length) return false;
                for (int i = 0; i < x.Length; i++)
                    if (x[i] != y[i]) return false;
                return true;
            }

            public int GetHashCode(ItemID[] obj)
            {
                if (obj == null) return 0;
                unchecked
                {
                    // For [3, 7] the hash is (17*31 + 3)*31 + 7 = 16437, since a ushort hashes to
                    // its own value.
                    int hash = 17;
                    foreach (var id in obj)
                        hash = hash * 31 + id.GetHashCode();
                    return hash;
                }
            }
        }
    }
}
