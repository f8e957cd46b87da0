using System;
using Unity.Collections;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Networked state of one tile, an element of the planet's NetworkList: the networked contents on
    /// it and whether it is destroyed. new TileState() is the neutral state.
    /// </summary>
    public struct TileState : INetworkSerializable, IEquatable<TileState>
    {
        /// <summary>
        /// References to the NetworkObjects of the tile's networked contents (at most 63).
        /// </summary>
        public FixedList512Bytes<NetworkObjectReference> ContentRefs;
        public bool IsDestroyed;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref IsDestroyed);

            int count = ContentRefs.Length;
            serializer.SerializeValue(ref count);
            if (serializer.IsReader)
                ContentRefs.Clear();

            for (int i = 0; i < count; i++)
            {
                NetworkObjectReference reference = serializer.IsReader ? default : ContentRefs[i];
                serializer.SerializeValue(ref reference);
                if (serializer.IsReader)
                    ContentRefs.Add(reference);
            }
        }

        public readonly bool Equals(TileState other) => IsDestroyed == other.IsDestroyed && ContentRefs.Equals(other.ContentRefs);
    }
}
