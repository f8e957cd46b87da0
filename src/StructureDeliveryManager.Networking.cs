/*
 * A network payload describing one delayed structure delivery. It writes its fixed fields first
 * and then the footprint ids as a count followed by each value, with the same code path used for
 * reading and writing.
 */
using ZenleVia.PlanetFactory.Databases;
using Unity.Netcode;
using System;
using System.Collections.Generic;

namespace ZenleVia.PlanetFactory
{
    [Serializable]
    public struct StructureDeliveryArgs : INetworkSerializable
    {
        public ulong DeliveryId;
        public TileContentID StructureId;
        public ulong TargetPlayerId;
        public int TargetTileId;
        public List<int> FootprintIds;
        public int RotationIndex;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref DeliveryId);
            serializer.SerializeValue(ref StructureId);
            serializer.SerializeValue(ref TargetPlayerId);
            serializer.SerializeValue(ref TargetTileId);
            serializer.SerializeValue(ref RotationIndex);

            // When writing, a null list is sent as a count of 0, so the reader always gets an
            // empty list rather than null.
            int count = FootprintIds?.Count ?? 0;
            serializer.SerializeValue(ref count);

            if (serializer.IsReader)
            {
                FastBufferReader reader = serializer.GetFastBufferReader();
                int remaining = reader.Length - reader.Position;
                // Before allocating, the reader rejects a negative count or one that would need
                // more than 4 bytes per id from the rest of the buffer. Example: 20 bytes left
                // allows at most 5 ids.
                if (count < 0 || count > remaining / sizeof(int))
                    throw new OverflowException($"FootprintIds count {count} does not fit the remaining {remaining} bytes.");
                FootprintIds = new List<int>(count);
            }

            for (int i = 0; i < count; i++)
            {
                // When reading, a dummy 0 is passed in and overwritten by SerializeValue.
                int id = serializer.IsReader ? 0 : FootprintIds[i];
                serializer.SerializeValue(ref id);
                if (serializer.IsReader)
                    FootprintIds.Add(id);
            }
        }
    }
}
