// Stand-in for Unity.Collections' FixedString64Bytes (part of the Unity Collections package, which can't run here).
using System;
using System.Runtime.CompilerServices;
using System.Text;

namespace Unity.Collections
{
    [InlineArray(62)]
    internal struct FixedBytes62
    {
        private byte element;
    }

    /// <summary>
    /// An unmanaged UTF-8 string of at most 61 bytes (64 bytes in all with its length).
    /// </summary>
    public struct FixedString64Bytes : IEquatable<FixedString64Bytes>
    {
        /// <summary>Largest number of UTF-8 bytes the string holds.</summary>
        public const int UTF8MaxLengthInBytes = 61;

        private ushort utf8LengthInBytes;
        private FixedBytes62 bytes;

        /// <summary>Copies <paramref name="source"/>, cut on a whole character to at most 61 UTF-8 bytes when it needs more.</summary>
        public FixedString64Bytes(string source)
        {
            source ??= string.Empty;
            while (Encoding.UTF8.GetByteCount(source) > UTF8MaxLengthInBytes)
                source = source[..(source.Length - (char.IsLowSurrogate(source[^1]) ? 2 : 1))];
            bytes = default;
            utf8LengthInBytes = (ushort)Encoding.UTF8.GetBytes(source, bytes);
        }

        public static implicit operator FixedString64Bytes(string s) => new(s);

        public override readonly string ToString() => Encoding.UTF8.GetString(((ReadOnlySpan<byte>)bytes)[..utf8LengthInBytes]);

        public readonly bool Equals(FixedString64Bytes other) =>
            ((ReadOnlySpan<byte>)bytes)[..utf8LengthInBytes].SequenceEqual(((ReadOnlySpan<byte>)other.bytes)[..other.utf8LengthInBytes]);

        public override readonly bool Equals(object obj) => obj is FixedString64Bytes o && Equals(o);

        public override readonly int GetHashCode() => ToString().GetHashCode();
    }
}
