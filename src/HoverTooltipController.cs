/*
 * Each frame, raycasts the UI under the mouse and shows the tooltip of the first hit object that
 * has an IHoverTooltipProvider component, hiding the tooltip when none is hovered.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
    public class HoverTooltipController : MonoBehaviour
    {
        [SerializeField] private TooltipInfoUI tooltipUI;

        private IHoverTooltipProvider currentProvider;

        private void Update()
        {
            PointerEventData pointerData = new(EventSystem.current)
            {
                position = Mouse.current.position.ReadValue()
            };

            List<RaycastResult> results = new();
            EventSystem.current.RaycastAll(pointerData, results);

            IHoverTooltipProvider top = null;

            // RaycastAll sorts its results nearest first, so the first provider found is the
            // topmost one.
            foreach (var r in results)
            {
                top = r.gameObject.GetComponent<IHoverTooltipProvider>();
                if (top != null) break;
            }

            if (top != null)
            {
                // Show runs only when the hovered provider changes, not on every frame spent over
                // the same one.
                if (top != currentProvider)
                {
                    currentProvider = top;
                    tooltipUI.Show(top.TooltipData);
                }
            }
            else if (currentProvider != null)
            {
                currentProvider = null;
                tooltipUI.Hide();
            }
        }
    }
}
