// Stand-in for Netcode for GameObjects' NetworkVariable (part of the Unity Netcode package, which can't run here).
using System;
using System.Collections.Generic;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission
    {
        Everyone,
        Owner
    }

    public enum NetworkVariableWritePermission
    {
        Server,
        Owner
    }

    /// <summary>Base of NetworkVariable and NetworkList.</summary>
    public abstract class NetworkVariableBase : IDisposable
    {
        public readonly NetworkVariableReadPermission ReadPerm;
        public readonly NetworkVariableWritePermission WritePerm;

        protected NetworkVariableBase(NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            ReadPerm = readPerm;
            WritePerm = writePerm;
        }

        public virtual void Dispose()
        {
        }
    }

    /// <summary>
    /// A value kept in step over the network. Setting Value raises OnValueChanged(previous, current)
    /// at once, and only when the new value differs from the old.
    /// </summary>
    public class NetworkVariable<T> : NetworkVariableBase
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        /// <summary>Raised synchronously on every write that changes the value.</summary>
        public OnValueChangedDelegate OnValueChanged;

        private T value;

        public NetworkVariable(T value = default,
            NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
            : base(readPerm, writePerm)
        {
            this.value = value;
        }

        public virtual T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value))
                    return;
                T previous = this.value;
                this.value = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }
}
