// Stand-in for Netcode for GameObjects' NetworkBehaviour (part of the Unity Netcode package, which can't run here).
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>
    /// A MonoBehaviour on a NetworkObject. Its flags read the NetworkManager singleton and its
    /// NetworkObject; spawn and despawn call OnNetworkSpawn, OnNetworkPostSpawn and OnNetworkDespawn.
    /// </summary>
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        private NetworkObject networkObject;

        public NetworkManager NetworkManager => NetworkManager.Singleton;

        /// <summary>The nearest NetworkObject on this object or a parent.</summary>
        public NetworkObject NetworkObject
        {
            get
            {
                if (networkObject == null)
                    networkObject = NetworkObject.Find(this);
                return networkObject;
            }
        }

        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsClient => NetworkManager != null && NetworkManager.IsClient;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public ulong OwnerClientId => NetworkObject != null ? NetworkObject.OwnerClientId : NetworkManager.ServerClientId;
        public ulong NetworkObjectId => NetworkObject != null ? NetworkObject.NetworkObjectId : 0;

        public virtual void OnNetworkSpawn()
        {
        }

        public virtual void OnNetworkDespawn()
        {
        }

        protected virtual void OnNetworkPostSpawn()
        {
        }

        /// <summary>Unity message; subclasses override it publicly.</summary>
        public virtual void OnDestroy()
        {
        }

        internal void InvokePostSpawn() => OnNetworkPostSpawn();
    }
}
