/*
 * Adds a serialized item category and a private helper that builds attribute text lines for the
 * item.
 */
using ZenleVia.UnityUtils.Common.Attributes;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    public partial class ItemData : ITooltipData
    {
        [Header("Info")]
        [SerializeField] private ItemCategories category;
        public ItemCategories Category => category;

        /// <summary>
        /// Builds a new list on every call. Lines added between the two marker comments end up in
        /// it; with nothing between them, the result is an empty list.
        /// </summary>
        private List<string> FormatAttributes()
        {
            List<string> lines = new List<string>();

            // GENERATED_ITEM_ATTRIBUTES_START

            // GENERATED_ITEM_ATTRIBUTES_END

            return lines;
        }
    }
}
