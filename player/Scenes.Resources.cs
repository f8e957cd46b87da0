using UnityEngine;
using UnityEngine.UI;
using static ZenleVia.PlanetFactory.Player.SceneKit;

namespace ZenleVia.PlanetFactory.Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// The resource bar of scene 2: ResourceUI with a row of item slots at the top left (made from the
        /// ResourceSlot prefab as items arrive) and the energy counter, a slot of the same prefab, at the top right.
        /// Its root is switched on here, since it holds no references that other roots' Awake needs.
        /// </summary>
        private static GameObject BuildResourceBar()
        {
            GameObject bar = Root("ResourceBar", typeof(RectTransform), typeof(Canvas));
            var slots = (RectTransform)Child(bar.transform, "ResourceSlots", typeof(HorizontalLayoutGroup)).transform;
            slots.GetComponent<HorizontalLayoutGroup>().spacing = 8f;
            slots.anchorMin = slots.anchorMax = slots.pivot = new Vector2(0f, 1f);
            slots.sizeDelta = new Vector2(1200f, 40f);
            slots.anchoredPosition = new Vector2(10f, -10f);

            ResourceSlotUI slotPrefab = Prefab<ResourceSlotUI>("Prefabs/UI/ResourceSlot");
            ResourceSlotUI energy = Object.Instantiate(slotPrefab, bar.transform);
            energy.name = "EnergyCounter";
            var energyRect = (RectTransform)energy.transform;
            energyRect.anchorMin = energyRect.anchorMax = energyRect.pivot = new Vector2(1f, 1f);
            energyRect.sizeDelta = new Vector2(260f, 40f);
            energyRect.anchoredPosition = new Vector2(-10f, -10f);

            bar.AddComponent<ResourceUI>()
                .Set("resourceSlotPrefab", slotPrefab)
                .Set("energyCounter", energy)
                .Set("resourceSlotsParent", slots);
            bar.SetActive(true);
            return bar;
        }
    }
}
