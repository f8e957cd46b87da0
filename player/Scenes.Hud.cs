using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static ZenleVia.PlanetFactory.Player.SceneKit;

namespace ZenleVia.PlanetFactory.Player
{
    public static partial class Scenes
    {
        /// <summary>
        /// The CameraManager with its main camera as a child. The follow point starts turned so that the orbit
        /// around the first player's planet also shows the hub planet beside it. Zoom: a wheel step of 1 moves
        /// about 2 units at 60 frames a second, between just above the surface and far enough to see both planets.
        /// </summary>
        private static GameObject BuildCamera()
        {
            GameObject root = Root("CameraManager", typeof(CameraManager));
            GameObject camera = Child(root.transform, "Main Camera", typeof(Camera));
            camera.tag = "MainCamera";
            var follow = new GameObject("CameraFollowTarget").transform;
            follow.rotation = Quaternion.Euler(0f, -133f, 0f);
            root.GetComponent<CameraManager>()
                .Set("TargetCamera", camera.GetComponent<Camera>())
                .Set("FollowTransform", follow)
                .Set("ZoomSpeed", 120f)
                .Set("MinDistance", 7f)
                .Set("MaxDistance", 60f);
            return root;
        }

        private static GameObject BuildSun() => Root("Sun", typeof(Light), typeof(SunLightFollow));

        /// <summary>
        /// The HUD canvas (its images and texts let the pointer through to the world): the toolbar along the bottom (buttons from the left) with its default bindings, the planet highlight,
        /// and the tooltip panels with their controllers: one for the hovered button, one for the structure chosen in build mode.
        /// </summary>
        private static GameObject BuildHud()
        {
            GameObject hud = Root("HUD", typeof(RectTransform), typeof(Canvas), typeof(HoverTooltipController), typeof(BuildModeTooltipController));

            GameObject toolbar = Child(hud.transform, "Toolbar", typeof(HorizontalLayoutGroup), typeof(ToolbarUI));
            Place(toolbar, Vector2.zero, new Vector2(1f, 0f), new Vector2(-40f, 100f), new Vector2(0f, 20f));
            ((RectTransform)toolbar.transform).pivot = new Vector2(0.5f, 0f);
            toolbar.GetComponent<HorizontalLayoutGroup>().spacing = 10f;
            toolbar.GetComponent<ToolbarUI>().Set("defaultToolbarBindings", new[]
            {
                Binding("Build Mode", "Toolbar_BuildMode", typeof(BuildModeAction)),
                Binding("Attack Mode", "Toolbar_AttackMode", typeof(AttackModeAction)),
                Binding("Camera Mode", "Toolbar_CameraMode", typeof(CameraModeAction)),
            });

            GameObject highlight = Child(hud.transform, "PlanetHighlight", typeof(PlanetHighlightUI));
            Place(highlight, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            GameObject container = Child(highlight.transform, "HighlightContainer");
            Place(container, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            GameObject frame = Child(container.transform, "HighlightFrame", typeof(Image));
            Place(frame, Vector2.zero, Vector2.zero, new Vector2(200f, 200f), Vector2.zero);
            frame.GetComponent<Image>().raycastTarget = false;
            TMP_Text planetName = HudText(frame, "PlanetName", new Vector2(0.5f, 1f), new Vector2(0.5f, 0f), new Vector2(400f, 40f));
            TMP_Text planetInfo = HudText(frame, "PlanetInfo", new Vector2(0.5f, 0f), new Vector2(0.5f, 1f), new Vector2(400f, 80f));
            highlight.GetComponent<PlanetHighlightUI>()
                .Set("highlightContainer", container.transform)
                .Set("highlightImage", frame.GetComponent<Image>())
                .Set("planetNameText", planetName)
                .Set("planetInfoText", planetInfo);

            // The build-mode panel comes first, so the hovered button's tooltip is drawn over it.
            hud.GetComponent<BuildModeTooltipController>().Set("tooltipUI", Tooltip(hud, "BuildTooltip"));
            hud.GetComponent<HoverTooltipController>().Set("tooltipUI", Tooltip(hud, "Tooltip"));
            return hud;
        }

        /// <summary>A tooltip panel that follows the pointer: texts NameTitle and NameDescription.</summary>
        private static TooltipInfoUI Tooltip(GameObject hud, string name)
        {
            GameObject tooltip = Child(hud.transform, name, typeof(TooltipInfoUI));
            Place(tooltip, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
            GameObject panel = Child(tooltip.transform, name + "Panel", typeof(Image));
            ((RectTransform)panel.transform).pivot = new Vector2(0f, 1f);
            Place(panel, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(360f, 160f), Vector2.zero);
            panel.GetComponent<Image>().raycastTarget = false;
            return tooltip.GetComponent<TooltipInfoUI>()
                .Set("titleText", HudText(panel, name + "Title", new Vector2(0.5f, 1f), new Vector2(0.5f, 1f), new Vector2(340f, 40f)))
                .Set("descriptionText", HudText(panel, name + "Description", new Vector2(0.5f, 0f), new Vector2(0.5f, 0f), new Vector2(340f, 110f)))
                .Set("panelRect", panel.transform);
        }

        /// <summary>Stacks each menu's controls in a column at the top left, below the resource bar, clear of the toolbar.</summary>
        private static void LayOutMenus(GameObject menus)
        {
            foreach (Transform menu in menus.transform)
            {
                Place(menu.gameObject, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(360f, 500f), new Vector2(40f, -80f));
                ((RectTransform)menu).pivot = new Vector2(0f, 1f);
                menu.gameObject.AddComponent<VerticalLayoutGroup>().spacing = 10f;
                foreach (Transform control in menu)
                {
                    ((RectTransform)control).sizeDelta = new Vector2(360f, 60f);
                    foreach (Transform part in control)
                    {
                        Place(part.gameObject, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);
                    }
                }
            }
        }

        private static ToolbarUI.DefaultToolbarBinding Binding(string name, string action, System.Type behaviour) => new()
        {
            name = name,
            icon = new Sprite { name = name },
            inputActionName = action,
            behaviourType = behaviour.AssemblyQualifiedName,
        };

        private static TMP_Text HudText(GameObject parent, string name, Vector2 anchor, Vector2 pivot, Vector2 size)
        {
            TMP_Text text = Text(parent.transform, name, "");
            text.raycastTarget = false;
            ((RectTransform)text.transform).pivot = pivot;
            Place(text.gameObject, anchor, anchor, size, Vector2.zero);
            return text;
        }

        /// <summary>Anchors, size and offset of a UI object.</summary>
        private static void Place(GameObject go, Vector2 anchorMin, Vector2 anchorMax, Vector2 size, Vector2 position)
        {
            var rt = (RectTransform)go.transform;
            rt.anchorMin = anchorMin;
            rt.anchorMax = anchorMax;
            rt.sizeDelta = size;
            rt.anchoredPosition = position;
        }
    }
}
