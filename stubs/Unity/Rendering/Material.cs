// Stand-in for UnityEngine's Material and MaterialPropertyBlock (part of the Unity engine, which can't run here).
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A named material; nothing is drawn.</summary>
    public class Material : Object
    {
        public Material()
        {
        }
    }

    /// <summary>Per-renderer shader values (colours, floats, vectors).</summary>
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetColor(string name, Color value) => values[name] = value;
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetVector(string name, Vector4 value) => values[name] = value;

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
