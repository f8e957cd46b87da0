// Stand-in for the engine's object cloning behind UnityEngine.Object.Instantiate (part of the Unity engine, which can't run here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Deep clone of GameObject hierarchies and assets with Unity's serialization rules: fresh instances (initialisers run),
    /// serialized fields copied, [Serializable] values, arrays and lists deep-copied, references inside the source remapped.
    /// </summary>
    internal static class Cloner
    {
        private static readonly object Skip = new object();
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Assembly s_StubAssembly = typeof(Object).Assembly;

        internal static Transform TransformOf(Object o) => (o as GameObject)?.transform ?? (o as Component)?.transform;

        internal static Object Clone(Object original, Transform parent, bool world, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)Create(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map, 0);
                copy.m_Name = original.m_Name + "(Clone)";
                if (copy is ScriptableObject so) EngineLoop.AwakeScriptable(so);
                return copy;
            }
            GameObject root = CloneTree(source, map);
            root.m_Name = source.m_Name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform && !(pair.Key is RectTransform))) CopyFields(pair.Key, pair.Value, map, 0);
            }
            Transform rootTransform = root.transform;
            if (parent != null)
            {
                rootTransform.m_Parent = parent;
                parent.m_Children.Add(rootTransform);
            }
            // When world is set but no position or rotation is passed, the copy keeps the source's
            // local values under its new parent, so its world pose can change; Unity's
            // instantiateInWorldSpace keeps the source's world pose instead.
            if (world)
            {
                if (position.HasValue) rootTransform.position = position.Value;
                if (rotation.HasValue) rootTransform.rotation = rotation.Value;
            }
            if (root.activeInHierarchy) EngineLoop.Activate(root);
            return map[original];
        }

        private static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            var go = new GameObject(src.m_Name, src.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes)
            {
                m_ActiveSelf = src.m_ActiveSelf, layer = src.layer, tag = src.tag,
            };
            map[src] = go;
            Transform st = src.transform, t = go.transform;
            map[st] = t;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            foreach (Component c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Create(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).m_Enabled = b.m_Enabled;
                map[c] = copy;
                go.Attach(copy);
            }
            foreach (Transform child in st.m_Children)
            {
                if (child.m_GameObject.m_Destroyed) continue;
                Transform ct = CloneTree(child.m_GameObject, map).transform;
                ct.m_Parent = t;
                t.m_Children.Add(ct);
            }
            return go;
        }

        private static object Create(Type t)
        {
            try
            {
                return Activator.CreateInstance(t, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(t);
            }
        }

        private static bool IsNetcode(Type t) => t.Namespace != null && t.Namespace.StartsWith("Unity.Netcode", StringComparison.Ordinal);

        /// <summary>Fields Unity would serialize (stand-in types: all their instance fields except events).</summary>
        private static FieldInfo[] Fields(Type type)
        {
            lock (s_Fields)
            {
                if (s_Fields.TryGetValue(type, out FieldInfo[] cached)) return cached;
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour)
                    && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Transform); t = t.BaseType)
                {
                    // Fields declared by types in a Unity.Netcode namespace are never copied here,
                    // so clones keep those types' own initial values; Unity copies their
                    // serialized fields like any other MonoBehaviour's.
                    if (IsNetcode(t)) continue;
                    bool stub = t.Assembly == s_StubAssembly;
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        if (!f.FieldType.IsValueType && IsNetcode(f.FieldType) && !typeof(Object).IsAssignableFrom(f.FieldType)) continue;
                        if (stub || f.IsPublic || f.IsDefined(typeof(SerializeField)) || f.IsDefined(typeof(SerializeReference))) list.Add(f);
                    }
                }
                return s_Fields[type] = list.ToArray();
            }
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(src.GetType()))
            {
                object v = CopyValue(f.GetValue(src), map, depth);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return v;
            }
            Type t = v.GetType();
            if (t.IsValueType) return v;
            if (depth > 10) return Skip;
            if (v is Array a)
            {
                var copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                {
                    object e = CopyValue(a.GetValue(i), map, depth + 1);
                    copy.SetValue(e == Skip ? a.GetValue(i) : e, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var copy = (IList)Activator.CreateInstance(t, src.Count);
                foreach (object item in src)
                {
                    object e = CopyValue(item, map, depth + 1);
                    copy.Add(e == Skip ? item : e);
                }
                return copy;
            }
            bool serializable = t.Assembly == s_StubAssembly
                || (t.IsDefined(typeof(SerializableAttribute), false) && !t.FullName.StartsWith("System.", StringComparison.Ordinal));
            if (!serializable || IsNetcode(t)) return Skip;
            object result = Create(t);
            CopyFields(v, result, map, depth + 1);
            return result;
        }
    }
}
