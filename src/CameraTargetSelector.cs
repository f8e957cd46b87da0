using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Marks the player whose camera follows it; NetworkPlayer enables it for the owning client only.
    /// </summary>
    public class CameraTargetSelector : MonoBehaviour
    {
    }
}
