/*
 * Shows the tooltip for the structure chosen in build mode while a BuildMode action runs on the
 * local player's action stack, and hides it when that action is interrupted or popped. Stack
 * events are hooked only once PlayerManager raises its local-player-ready event after this
 * component is enabled. That handler keeps the player so OnDisable can unhook the same events.
 * While a BuildMode runs, its OnStructureSelected event calls Show with each new selection.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class BuildModeTooltipController : MonoBehaviour
    {
        [SerializeField] private TooltipInfoUI tooltipUI;

        /// <summary>
        /// Set by OnLocalPlayerReady and null until then; OnDisable skips the stack unhooking while
        /// it is null.
        /// </summary>
        private NetworkPlayer localPlayer;

        private void OnEnable()
        {
            PlayerManager.Instance.OnLocalPlayerReady += OnLocalPlayerReady;
        }

        private void OnDisable()
        {
            PlayerManager.Instance.OnLocalPlayerReady -= OnLocalPlayerReady;

            // The action stack's handlers go too; the ready event adds them again on enable.
            if (localPlayer != null && localPlayer.ActionStack != null)
            {
                localPlayer.ActionStack.OnActionBegun -= OnActionBegun;
                localPlayer.ActionStack.OnActionInterrupted -= OnActionInterrupted;
                localPlayer.ActionStack.OnActionPopped -= OnActionPopped;
            }
        }

        private void OnLocalPlayerReady(NetworkPlayer localPlayer)
        {
            this.localPlayer = localPlayer;
            localPlayer.ActionStack.OnActionBegun += OnActionBegun;
            localPlayer.ActionStack.OnActionInterrupted += OnActionInterrupted;
            localPlayer.ActionStack.OnActionPopped += OnActionPopped;
        }

        /// <summary>
        /// A BuildMode that already has a structure selected shows it at once; later selections
        /// arrive through the event hooked here.
        /// </summary>
        private void OnActionBegun(ZenleVia.UnityUtils.Runtime.ActionStacks.Actions.IAction action)
        {
            if (action is BuildMode buildMode)
            {
                if (buildMode.CurrentStructureData != null)
                    tooltipUI.Show(buildMode.CurrentStructureData);
                buildMode.OnStructureSelected += TooltipOnStructureSelected;
            }
        }

        private void OnActionInterrupted(ZenleVia.UnityUtils.Runtime.ActionStacks.Actions.IAction action)
        {
            if (action is BuildMode buildMode)
            {
                buildMode.OnStructureSelected -= TooltipOnStructureSelected;
                tooltipUI.Hide();
            }
        }

        /// <summary>
        /// Same as the interrupt path: the handler is removed before hiding, so later selections on
        /// that BuildMode no longer show the tooltip.
        /// </summary>
        private void OnActionPopped(ZenleVia.UnityUtils.Runtime.ActionStacks.Actions.IAction action)
        {
            if (action is BuildMode buildMode)
            {
                buildMode.OnStructureSelected -= TooltipOnStructureSelected;
                tooltipUI.Hide();
            }
        }

        private void TooltipOnStructureSelected(ZenleVia.PlanetFactory.Databases.TileContentData structureData)
        {
            tooltipUI.Show(structureData);
        }
    }
}
