/*
 * Asset that authors a recipe by referencing item definitions. Each read of Value resolves those
 * definitions into item IDs and builds a new Recipe. The inputs and the output are resolved the
 * same way: a missing definition becomes ItemID.None rather than throwing, and its quantity is
 * kept.
 */
using System;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    [CreateAssetMenu(fileName = "new RecipeDefinition", menuName = "PlanetFactory/Definitions/RecipeDefinition")]
    public class RecipeDefinition : DatabaseValueWrapper<Recipe>
    {
        [Serializable]
        public struct InputItemEntry
        {
            public ItemDefinition itemDefinition;
            public int quantity;
        }

        [SerializeField] private ItemDefinition outputItem;
        public override Recipe Value
        {
            get
            {
                // A new array is allocated on every read of Value, so each caller gets its own
                // input stacks.
                var resolvedInputs = new ItemStack[inputItems.Length];
                for (int i = 0; i < inputItems.Length; i++)
                {
                    var itemDef = inputItems[i].itemDefinition;
                    ItemID id = itemDef != null ? itemDef.Value.ItemID : ItemID.None;
                    resolvedInputs[i] = new ItemStack(id, inputItems[i].quantity);
                }

                ItemID outputId = outputItem != null ? outputItem.Value.ItemID : ItemID.None;
                var outputStack = new ItemStack(outputId, outputQuantity);

                return new Recipe(resolvedInputs, outputStack, baseProductionTime);
            }
        }

        [SerializeField] private InputItemEntry[] inputItems = Array.Empty<InputItemEntry>();
        /// <summary>
        /// A freshly created asset yields one output item and takes 1 second of base time.
        /// </summary>
        [SerializeField] private int outputQuantity = 1;
        [SerializeField] private float baseProductionTime = 1f;
    }
}
