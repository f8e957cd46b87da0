/*
 * Toolbar action that passes the press to the local player's BuildMode through PushOrExit(null);
 * with no local player or no such component, the press does nothing.
 */
namespace ZenleVia.PlanetFactory
{
    public class BuildModeAction : ToolbarButtonAction
    {
        public override void PerformAction()
        {
            NetworkPlayer localPlayer = PlayerManager.Instance.GetLocalPlayer();
            if (localPlayer == null) return;

            if (localPlayer.TryGetComponent<BuildMode>(out var buildMode))
                buildMode.PushOrExit(null);
        }
    }
}
