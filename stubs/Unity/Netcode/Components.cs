// Stand-in for Netcode for GameObjects' Unity.Netcode.Components namespace (part of the Unity Netcode package, which can't run here).
namespace Unity.Netcode.Components
{
    /// <summary>Placeholder so the namespace exists; src imports it without using a member.</summary>
    public class NetworkTransform : NetworkBehaviour
    {
    }
}
