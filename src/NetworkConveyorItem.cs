using System;
using ZenleVia.PlanetFactory.Databases;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// One item stack riding a ProceduralConveyor. Progress 0 to 0.5 runs from the entry to the centre,
    /// 0.5 to 1 from the centre to the exit; EntryOffset is the unit local direction of the entry point.
    /// </summary>
    public struct NetworkConveyorItem : INetworkSerializable, IEquatable<NetworkConveyorItem>
    {
        public ItemStack Stack;
        public float Progress;
        public Vector3 EntryOffset;

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref Stack);
            serializer.SerializeValue(ref Progress);
            serializer.SerializeValue(ref EntryOffset);
        }

        public readonly bool Equals(NetworkConveyorItem other) =>
            Stack.Equals(other.Stack) && Progress == other.Progress && EntryOffset == other.EntryOffset;
    }
}
