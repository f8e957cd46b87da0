// Stand-in for Netcode for GameObjects' NetworkObject (part of the Unity Netcode package, which can't run here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>
    /// Gives a GameObject a network identity. Spawning (server only) assigns the next id, registers
    /// it in SpawnManager.SpawnedObjects and calls OnNetworkSpawn, then OnNetworkPostSpawn, on
    /// every NetworkBehaviour it owns (those whose nearest NetworkObject is this one).
    /// </summary>
    public class NetworkObject : MonoBehaviour
    {
        private List<NetworkBehaviour> behaviours = new();

        public ulong NetworkObjectId { get; internal set; }
        public ulong OwnerClientId { get; internal set; }
        public bool IsSpawned { get; internal set; }
        public bool IsPlayerObject { get; internal set; }

        /// <summary>True for objects spawned by StartHost from the scene; Shutdown despawns them without destroying.</summary>
        internal bool IsSceneObject;

        /// <summary>Kept for the caller; every client sees every object in the stand-in.</summary>
        public bool SpawnWithObservers = true;

        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsOwner => NetworkManager != null && OwnerClientId == NetworkManager.LocalClientId;

        public void Spawn(bool destroyWithScene = false) => SpawnInternal(NetworkManager.ServerClientId, false);

        public void SpawnWithOwnership(ulong clientId, bool destroyWithScene = false) => SpawnInternal(clientId, false);

        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false) => SpawnInternal(clientId, true);

        /// <summary>Calls OnNetworkDespawn on its behaviours, unregisters, then destroys the GameObject if <paramref name="destroy"/>.</summary>
        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned)
            {
                Debug.LogError("Object is not spawned!");
                return;
            }
            // Spawned network objects below this one go first, while this one is still whole.
            if (destroy)
            {
                foreach (NetworkObject child in GetComponentsInChildren<NetworkObject>(true))
                {
                    if (child != this && child.IsSpawned) child.Despawn(false);
                }
            }
            IsSpawned = false;
            foreach (var b in behaviours)
                Invoke(b.OnNetworkDespawn);
            if (NetworkManager != null)
                NetworkManager.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
            if (destroy)
                Destroy(gameObject);
        }

        /// <summary>Reparents the transform; false unless spawned and the parent (if any) has a NetworkObject.</summary>
        public bool TrySetParent(Transform parent, bool worldPositionStays = true)
        {
            if (!IsSpawned || (parent != null && parent.GetComponent<NetworkObject>() == null))
                return false;
            transform.SetParent(parent, worldPositionStays);
            return true;
        }

        /// <summary>No-op: nothing is replicated, so visibility has no effect.</summary>
        public void NetworkShow(ulong clientId)
        {
        }

        /// <summary>No-op: nothing is replicated, so visibility has no effect.</summary>
        public void NetworkHide(ulong clientId)
        {
        }

        private void SpawnInternal(ulong owner, bool playerObject)
        {
            var manager = NetworkManager;
            if (manager == null || !manager.IsListening)
                throw new InvalidOperationException("NetworkManager is not listening, start a server or host before spawning objects.");
            if (!manager.IsServer)
                throw new InvalidOperationException("Only the server can spawn NetworkObjects.");
            if (IsSpawned)
                throw new InvalidOperationException("Object is already spawned.");
            NetworkObjectId = manager.SpawnManager.NextObjectId++;
            OwnerClientId = owner;
            IsPlayerObject = playerObject;
            IsSpawned = true;
            manager.SpawnManager.SpawnedObjects[NetworkObjectId] = this;
            behaviours = new List<NetworkBehaviour>();
            foreach (var b in GetComponentsInChildren<NetworkBehaviour>(true))
                if (Find(b) == this)
                    behaviours.Add(b);
            foreach (var b in behaviours)
                Invoke(b.OnNetworkSpawn);
            foreach (var b in behaviours)
                Invoke(b.InvokePostSpawn);
        }

        private static void Invoke(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>The nearest NetworkObject on the component's object or its parents.</summary>
        internal static NetworkObject Find(Component c)
        {
            for (var t = c.transform; t != null; t = t.parent)
            {
                var o = t.GetComponent<NetworkObject>();
                if (o != null)
                    return o;
            }
            return null;
        }

        private void OnDestroy()
        {
            if (IsSpawned)
                Despawn(false);
        }
    }
}
