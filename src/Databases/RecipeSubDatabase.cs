/*
 * Asset that groups recipe definitions; all of its behaviour comes from the generic SubDatabase
 * base with Recipe values.
 */
using UnityEngine.AddressableAssets;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "RecipeSubDatabase", menuName = "PlanetFactory/Databases/Recipes/RecipeSubDatabase")]
    public class RecipeSubDatabase : SubDatabase<Recipe, RecipeDefinition>
    {
        
    }
}
