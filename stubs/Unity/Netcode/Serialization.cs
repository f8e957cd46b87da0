// Stand-in for Netcode for GameObjects' serialization types (part of the Unity Netcode package, which can't run here).
using System;
using System.IO;
using System.Runtime.InteropServices;
using Unity.Collections;
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>A type that writes and reads itself through a BufferSerializer.</summary>
    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    /// <summary>The reading or writing side behind a BufferSerializer.</summary>
    public interface IReaderWriter
    {
        bool IsReader { get; }
        bool IsWriter { get; }
        FastBufferReader GetFastBufferReader();
        FastBufferWriter GetFastBufferWriter();

        /// <summary>Writes the bytes, or fills them from the buffer when reading.</summary>
        void SerializeBytes(Span<byte> bytes);
    }

    /// <summary>
    /// Writes or reads values in one call shape, so NetworkSerialize works both ways.
    /// </summary>
    public struct BufferSerializer<TReaderWriter> where TReaderWriter : IReaderWriter
    {
        private TReaderWriter impl;

        internal BufferSerializer(TReaderWriter impl)
        {
            this.impl = impl;
        }

        public bool IsReader => impl.IsReader;
        public bool IsWriter => impl.IsWriter;

        public FastBufferReader GetFastBufferReader() => impl.GetFastBufferReader();
        public FastBufferWriter GetFastBufferWriter() => impl.GetFastBufferWriter();

        public void SerializeValue<T>(ref T value, FastBufferWriter.ForPrimitives unused = default)
            where T : unmanaged, IComparable, IConvertible, IComparable<T>, IEquatable<T> => Raw(ref value);

        /// <summary>When reading, the value is first replaced by <c>new T()</c>.</summary>
        public void SerializeValue<T>(ref T value, FastBufferWriter.ForNetworkSerializable unused = default)
            where T : INetworkSerializable, new()
        {
            if (IsReader)
                value = new T();
            value.NetworkSerialize(this);
        }

        public void SerializeValue(ref FixedString64Bytes value) => Raw(ref value);

        public void SerializeValue(ref Vector3 value) => Raw(ref value);

        public void SerializeNetworkSerializable<T>(ref T value) where T : INetworkSerializable, new() =>
            SerializeValue(ref value, default(FastBufferWriter.ForNetworkSerializable));

        private void Raw<T>(ref T value) where T : unmanaged =>
            impl.SerializeBytes(MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1)));
    }

    /// <summary>The writing side of a BufferSerializer.</summary>
    public struct BufferSerializerWriter : IReaderWriter
    {
        private FastBufferWriter writer;

        public BufferSerializerWriter(FastBufferWriter writer)
        {
            this.writer = writer;
        }

        public bool IsReader => false;
        public bool IsWriter => true;
        public FastBufferReader GetFastBufferReader() => throw new InvalidOperationException("Cannot get a reader while writing.");
        public FastBufferWriter GetFastBufferWriter() => writer;
        public void SerializeBytes(Span<byte> bytes) => writer.Stream.Write(bytes);
    }

    /// <summary>The reading side of a BufferSerializer.</summary>
    public struct BufferSerializerReader : IReaderWriter
    {
        private FastBufferReader reader;

        public BufferSerializerReader(FastBufferReader reader)
        {
            this.reader = reader;
        }

        public bool IsReader => true;
        public bool IsWriter => false;
        public FastBufferReader GetFastBufferReader() => reader;
        public FastBufferWriter GetFastBufferWriter() => throw new InvalidOperationException("Cannot get a writer while reading.");

        public void SerializeBytes(Span<byte> bytes)
        {
            if (reader.Stream.Read(bytes) < bytes.Length)
                throw new OverflowException("Reading past the end of the buffer.");
        }
    }

    /// <summary>A growable byte buffer to write into (copies share the same buffer).</summary>
    public struct FastBufferWriter : IDisposable
    {
        /// <summary>Overload selectors for SerializeValue.</summary>
        public struct ForPrimitives
        {
        }

        public struct ForNetworkSerializable
        {
        }

        internal readonly MemoryStream Stream;

        /// <summary>
        /// The allocator and maxSize are ignored, and the MemoryStream grows as far as writes need.
        /// The library's writer instead allocates native memory of the given size from that
        /// allocator and can grow only up to maxSize.
        /// </summary>
        public FastBufferWriter(int size, Allocator allocator, int maxSize = -1)
        {
            Stream = new MemoryStream(size);
        }

        public int Position => (int)Stream.Position;
        public int Length => (int)Stream.Length;

        public void WriteNetworkSerializable<T>(in T value) where T : INetworkSerializable
        {
            T copy = value;
            copy.NetworkSerialize(new BufferSerializer<BufferSerializerWriter>(new BufferSerializerWriter(this)));
        }

        public byte[] ToArray() => Stream.ToArray();

        /// <summary>
        /// This does nothing here, unlike the library's FastBufferWriter, whose Dispose frees the
        /// native memory it allocated.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>A byte buffer to read from (copies share the read position).</summary>
    public struct FastBufferReader : IDisposable
    {
        internal readonly MemoryStream Stream;

        public FastBufferReader(byte[] buffer, Allocator copyAllocator, int length = -1, int offset = 0)
        {
            // The MemoryStream wraps the given array without copying it and ignores copyAllocator,
            // so later edits to the array show through. The library's reader copies the bytes into
            // native memory from that allocator.
            Stream = new MemoryStream(buffer, offset, length < 0 ? buffer.Length - offset : length, false);
        }

        public FastBufferReader(FastBufferWriter writer, Allocator copyAllocator, int length = -1, int offset = 0)
            : this(writer.ToArray(), copyAllocator, length, offset)
        {
        }

        public int Position => (int)Stream.Position;
        public int Length => (int)Stream.Length;

        public void ReadNetworkSerializable<T>(out T value) where T : INetworkSerializable, new()
        {
            value = new T();
            value.NetworkSerialize(new BufferSerializer<BufferSerializerReader>(new BufferSerializerReader(this)));
        }

        public void Dispose()
        {
        }
    }
}
