/*
 * Provides a toolbar button that carries tooltip data, a keybinding label and an icon, and creates
 * instances from a prefab loaded once through Addressables under the key "ToolbarButton" and
 * cached in a static field. Later calls reuse the cached prefab and return an unparented copy for
 * the caller to place.
 */
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace ZenleVia.PlanetFactory
{
    public class ToolbarButton : Button, IHoverTooltipProvider
    {
        [SerializeField] private TMP_Text keybindingText;
        [SerializeField] private Image iconImage;

        private static ToolbarButton prefab;

        public ITooltipData TooltipData { get; private set; }

        public void SetTooltipData(ITooltipData data)
        {
            TooltipData = data;
        }

        public void SetKeybindingText(string text)
        {
            if (keybindingText != null)
            {
                keybindingText.text = text;
            }
        }

        public void SetIcon(Sprite icon)
        {
            // A null icon leaves the prefab's sprite in place, which is what the exit buttons in
            // ToolbarUI get, since they pass no icon.
            if (iconImage != null && icon != null)
            {
                iconImage.sprite = icon;
            }
        }

        public void SetName(string name)
        {
            gameObject.name = "ToolbarButton_" + name;
        }

        public static async Task<ToolbarButton> CreateAsync()
        {
            // The Unity bool check also treats a destroyed cached prefab as missing and loads it
            // again.
            if (!prefab)
            {
                var prefabObject = await Addressables.LoadAssetAsync<GameObject>("ToolbarButton").Task;
                if (prefabObject == null)
                {
                    throw new System.Exception($"ToolbarButton prefab not found");
                }
                if (!prefabObject.TryGetComponent(out ToolbarButton prefabButton))
                {
                    throw new System.Exception($"ToolbarButton component missing on prefab");
                }

                ToolbarButton.prefab = prefabButton;
            }

            return Instantiate(prefab);
        }
    }
}
