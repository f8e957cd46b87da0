// Replacement for the maker's library struct ZenleVia.Util.Networking.NetworkGuid, written from the callers in src/.
using System;
using Unity.Netcode;

namespace ZenleVia.Util.Networking
{
    /// <summary>
    /// An unmanaged, network-serializable Guid (two ulongs), usable in NetworkList elements.
    /// </summary>
    public struct NetworkGuid : INetworkSerializable, IEquatable<NetworkGuid>
    {
        public ulong FirstHalf;
        public ulong SecondHalf;

        public NetworkGuid(Guid guid)
        {
            Span<byte> bytes = stackalloc byte[16];
            guid.TryWriteBytes(bytes);
            FirstHalf = BitConverter.ToUInt64(bytes[..8]);
            SecondHalf = BitConverter.ToUInt64(bytes[8..]);
        }

        public static implicit operator NetworkGuid(Guid guid) => new NetworkGuid(guid);

        public void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter
        {
            serializer.SerializeValue(ref FirstHalf);
            serializer.SerializeValue(ref SecondHalf);
        }

        public bool Equals(NetworkGuid other) => FirstHalf == other.FirstHalf && SecondHalf == other.SecondHalf;
        public override bool Equals(object obj) => obj is NetworkGuid other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(FirstHalf, SecondHalf);
    }
}
