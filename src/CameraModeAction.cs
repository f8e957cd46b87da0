/*
 * Toolbar action that calls CameraManager.ToggleMode on each press; its Setup only runs the base
 * click wiring.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class CameraModeAction : ToolbarButtonAction
    {
        public override void Setup(ToolbarButton button)
        {
            base.Setup(button);
        }

        public override void PerformAction()
        {
            CameraManager.Instance.ToggleMode();
        }
    }
}
