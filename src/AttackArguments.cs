/*
 * Holds one attack's id, weapon, damage amount and source and target player and tile, and writes
 * or reads them when the struct travels in an RPC.
 */
using System;
using ZenleVia.PlanetFactory.Databases;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    [Serializable]
    public struct AttackArguments : INetworkSerializable
    {
        public ulong AttackId;
        public ItemID WeaponItemID;
        public int DamageAmount;
        public ulong SourcePlayerId;
        public int SourceTileId;
        public ulong TargetPlayerId;
        public int TargetTileId;

        /// <summary>
        /// The same calls both write and read, so every peer must serialize the fields in this
        /// exact order; reordering or adding a field changes the layout that peers expect.
        /// </summary>
        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref AttackId);
            serializer.SerializeValue(ref WeaponItemID);
            serializer.SerializeValue(ref DamageAmount);
            serializer.SerializeValue(ref SourcePlayerId);
            serializer.SerializeValue(ref SourceTileId);
            serializer.SerializeValue(ref TargetPlayerId);
            serializer.SerializeValue(ref TargetTileId);
        }
    }
}
