using System.Collections.Generic;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    public abstract class SubDatabase<TValue, TWrapper> : ScriptableObject where TWrapper : DatabaseValueWrapper<TValue>
    {
        [SerializeField]
        protected List<TWrapper> entries;

        /// <summary>
        /// ConvertAll builds a new list on every access, and it throws if entries is null.
        /// </summary>
        public IReadOnlyList<TValue> Entries => this.entries.ConvertAll(e => e.Value);
    }

    /// <summary>
    /// Just a lil wrapper type so sub databases show up in the editor.
    /// </summary>
    public abstract class DatabaseValueWrapper<TValue> : ScriptableObject
    {
        /// <summary>
        /// Each entry is its own asset, which lets the serialized list hold values of any TValue.
        /// </summary>
        public abstract TValue Value { get; }
    }
}
