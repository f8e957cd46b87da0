/*
 * Plain serializable recipe: the input stacks it consumes, one output stack and a base production
 * time. The constructor turns a null input array into an empty one, so callers can iterate without
 * a null check.
 */
using Unity.Netcode.Components;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace ZenleVia.PlanetFactory.Databases
{
    [Serializable]
    public struct Recipe
    {
        public ItemStack[] inputItems;
        public ItemStack outputItem;
        public float baseProductionTime;

        public Recipe(ItemStack[] inputs, ItemStack output, float baseProductionTime)
        {
            inputItems = inputs ?? Array.Empty<ItemStack>();
            outputItem = output;
            this.baseProductionTime = baseProductionTime;
        }
    }
}
