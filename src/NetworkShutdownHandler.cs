/*
 * Shuts down the running NetworkManager whenever this component is disabled or destroyed, keeping
 * messages still queued rather than discarding them.
 */
using UnityEngine;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    [DefaultExecutionOrder(-100)]
    public class NetworkShutdownHandler : MonoBehaviour
    {
        void OnDisable()
        {
            if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsListening)
            {
                NetworkManager.Singleton.Shutdown(false);
            }
        }
    }
}
