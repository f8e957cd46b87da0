// Stand-in for Netcode for GameObjects' NetworkObjectReference (part of the Unity Netcode package, which can't run here).
using System;

namespace Unity.Netcode
{
    /// <summary>An unmanaged handle to a spawned NetworkObject, resolved by id through the SpawnManager.</summary>
    public struct NetworkObjectReference : INetworkSerializable, IEquatable<NetworkObjectReference>
    {
        private ulong networkObjectId;

        /// <summary>Throws ArgumentNullException for null and ArgumentException for an object that is not spawned.</summary>
        public NetworkObjectReference(NetworkObject networkObject)
        {
            if (networkObject == null)
                throw new ArgumentNullException(nameof(networkObject));
            if (!networkObject.IsSpawned)
                throw new ArgumentException("NetworkObjectReference can only be created from spawned NetworkObjects.");
            networkObjectId = networkObject.NetworkObjectId;
        }

        /// <summary>Finds the object among the spawned ones; false if it is not (or no longer) spawned.</summary>
        public readonly bool TryGet(out NetworkObject networkObject, NetworkManager networkManager = null)
        {
            if (networkManager == null)
                networkManager = NetworkManager.Singleton;
            networkObject = null;
            return networkManager != null && networkManager.SpawnManager.SpawnedObjects.TryGetValue(networkObjectId, out networkObject);
        }

        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new(networkObject);

        public readonly bool Equals(NetworkObjectReference other) => networkObjectId == other.networkObjectId;

        public override readonly bool Equals(object obj) => obj is NetworkObjectReference o && Equals(o);

        public override readonly int GetHashCode() => networkObjectId.GetHashCode();

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter =>
            serializer.SerializeValue(ref networkObjectId);
    }
}
