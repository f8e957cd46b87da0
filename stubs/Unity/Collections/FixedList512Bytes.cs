// Stand-in for Unity.Collections' FixedList512Bytes<T> (part of the Unity Collections package, which can't run here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    [InlineArray(510)]
    internal struct FixedBytes510
    {
        private byte element;
    }

    /// <summary>
    /// An unmanaged list of up to 510 bytes of elements, stored inline (a copy is a separate list).
    /// </summary>
    public struct FixedList512Bytes<T> : IEnumerable<T>, IEquatable<FixedList512Bytes<T>> where T : unmanaged
    {
        private ushort length;
        private FixedBytes510 buffer;

        [UnscopedRef]
        private Span<T> Items => MemoryMarshal.Cast<byte, T>((Span<byte>)buffer)[..length];

        /// <summary>Number of elements.</summary>
        public readonly int Length => length;

        /// <summary>Most elements the list can hold.</summary>
        public readonly int Capacity => 510 / Unsafe.SizeOf<T>();

        public T this[int index]
        {
            get => Items[index];
            set => Items[index] = value;
        }

        /// <summary>Appends an element; throws IndexOutOfRangeException when full.</summary>
        public void Add(in T item)
        {
            if (length >= Capacity)
                throw new IndexOutOfRangeException($"Length {length + 1} exceeds Capacity {Capacity}");
            length++;
            Items[length - 1] = item;
        }

        /// <summary>Removes the element at <paramref name="index"/>, keeping the order of the rest.</summary>
        public void RemoveAt(int index)
        {
            var items = Items;
            items[(index + 1)..].CopyTo(items[index..]);
            length--;
        }

        public void Clear() => length = 0;

        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)Items.ToArray()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Equals(FixedList512Bytes<T> other) =>
            MemoryMarshal.AsBytes(Items).SequenceEqual(MemoryMarshal.AsBytes(other.Items));

        public override bool Equals(object obj) => obj is FixedList512Bytes<T> o && Equals(o);

        public override int GetHashCode() => length;
    }
}
