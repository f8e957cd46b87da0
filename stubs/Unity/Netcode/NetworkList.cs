// Stand-in for Netcode for GameObjects' NetworkList (part of the Unity Netcode package, which can't run here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Netcode
{
    /// <summary>One change of a NetworkList, as passed to OnListChanged.</summary>
    public struct NetworkListEvent<T>
    {
        public enum EventType : byte
        {
            Add,
            Insert,
            Remove,
            RemoveAt,
            Value,
            Clear,
            Full
        }

        public EventType Type;
        public T Value;
        public T PreviousValue;
        public int Index;
    }

    /// <summary>
    /// A list kept in step over the network. Each change raises OnListChanged at once.
    /// Elements are copies: write a changed element back with the indexer.
    /// </summary>
    public class NetworkList<T> : NetworkVariableBase, IEnumerable<T> where T : unmanaged, IEquatable<T>
    {
        public delegate void OnListChangedDelegate(NetworkListEvent<T> changeEvent);

        public event OnListChangedDelegate OnListChanged;

        private readonly List<T> list = new();

        public NetworkList(IEnumerable<T> values = default,
            NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
            : base(readPerm, writePerm)
        {
            if (values != null)
                list.AddRange(values);
        }

        public int Count => list.Count;

        /// <summary>Setting an element raises a Value event when it differs from the old one.</summary>
        public T this[int index]
        {
            get => list[index];
            set
            {
                T previous = list[index];
                list[index] = value;
                if (!previous.Equals(value))
                    Raise(NetworkListEvent<T>.EventType.Value, index, value, previous);
            }
        }

        public void Add(T item)
        {
            list.Add(item);
            Raise(NetworkListEvent<T>.EventType.Add, list.Count - 1, item);
        }

        public void RemoveAt(int index)
        {
            T item = list[index];
            list.RemoveAt(index);
            Raise(NetworkListEvent<T>.EventType.RemoveAt, index, item);
        }

        public void Clear()
        {
            list.Clear();
            Raise(NetworkListEvent<T>.EventType.Clear, 0, default);
        }

        public IEnumerator<T> GetEnumerator() => list.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        private void Raise(NetworkListEvent<T>.EventType type, int index, T value, T previous = default) =>
            OnListChanged?.Invoke(new NetworkListEvent<T> { Type = type, Index = index, Value = value, PreviousValue = previous });
    }
}
