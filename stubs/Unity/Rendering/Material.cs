// Stand-in for UnityEngine's Material and MaterialPropertyBlock (part of the Unity engine, which can't run here).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A named set of shader values; nothing is drawn.</summary>
    public class Material : Object
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Material()
        {
        }

        /// <summary>A copy of another material (name and values).</summary>
        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            foreach (KeyValuePair<string, object> kv in source.values)
            {
                values[kv.Key] = kv.Value;
            }
        }

        /// <summary>The main colour (the "_Color"/"_BaseColor" property).</summary>
        [field: SerializeField] public Color color { get; set; } = Color.white;

        public void SetColor(string name, Color value)
        {
            if (name == "_Color" || name == "_BaseColor")
            {
                color = value;
            }
            else
            {
                values[name] = value;
            }
        }

        public Color GetColor(string name) =>
            name == "_Color" || name == "_BaseColor" ? color : values.TryGetValue(name, out object v) ? (Color)v : default;

        public void SetFloat(string name, float value) => values[name] = value;

        public float GetFloat(string name) => values.TryGetValue(name, out object v) ? (float)v : 0f;
    }

    /// <summary>Per-renderer shader values (colours, floats, vectors).</summary>
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void Clear() => values.Clear();

        public void SetColor(string name, Color value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;

        public Color GetColor(string name) => values.TryGetValue(name, out object v) ? (Color)v : default;
        public float GetFloat(string name) => values.TryGetValue(name, out object v) ? (float)v : 0f;

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            foreach (KeyValuePair<string, object> kv in other.values)
            {
                values[kv.Key] = kv.Value;
            }
        }
    }
}
