// Stand-in for UnityEngine.GameObject (part of the Unity engine, which can't run here).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A node of the scene: a Transform plus components. New GameObjects are active scene roots.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true, m_DontDestroyOnLoad;

        public GameObject(string name)
        {
            m_Name = name;
            Attach(new Transform());
            EngineLoop.s_GameObjects.Add(this);
        }

        /// <summary>Creates the GameObject with the given components (a RectTransform replaces the Transform).</summary>
        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components) AddComponent(t);
        }

        public Transform transform => m_Transform;
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => m_ActiveSelf;

        /// <summary>Active itself and all its parents.</summary>
        public bool activeInHierarchy => m_ActiveSelf && (m_Transform.m_Parent == null || m_Transform.m_Parent.m_GameObject.activeInHierarchy);

        /// <summary>True when the object lives in a scene (not under EngineLoop.AssetRoot, the prefab store).</summary>
        internal bool IsInScene => EngineLoop.s_AssetRoot == null || m_Transform.root != EngineLoop.s_AssetRoot;

        public bool CompareTag(string tag) => this.tag == tag;

        /// <summary>Activates or deactivates; OnEnable/OnDisable (and a first Awake) run down the hierarchy.</summary>
        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) EngineLoop.Activate(this);
            else EngineLoop.Deactivate(this);
        }

        internal void Attach(Component c)
        {
            c.m_GameObject = this;
            if (c is Transform t)
            {
                m_Transform = t;
                m_Components.Insert(0, t);
                return;
            }
            m_Components.Add(c);
            EngineLoop.Register(c);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds a component (and those its [RequireComponent] names); Awake/OnEnable run at once when active.</summary>
        public Component AddComponent(Type componentType)
        {
            if (typeof(Transform).IsAssignableFrom(componentType)) return ReplaceTransform(componentType);
            foreach (RequireComponent rc in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                {
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
                }
            }
            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (activeInHierarchy) EngineLoop.ActivateComponent(c);
            return c;
        }

        private Transform ReplaceTransform(Type type)
        {
            Transform old = m_Transform;
            if (type.IsInstanceOfType(old)) return old;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_LocalPosition = old.m_LocalPosition;
            t.m_LocalRotation = old.m_LocalRotation;
            t.m_LocalScale = old.m_LocalScale;
            t.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = t;
            t.m_Children.AddRange(old.m_Children);
            foreach (Transform child in t.m_Children) child.m_Parent = t;
            m_Components.RemoveAt(0);
            old.m_Destroyed = true;
            Attach(t);
            return t;
        }

        /// <summary>First component that `is T` (interfaces and base types match).</summary>
        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T t) return t;
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            Collect(list, false, true);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        /// <summary>Components on this object and its descendants (inactive descendants only with includeInactive).</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive, false);
            return list.ToArray();
        }

        private void Collect<T>(List<T> list, bool includeInactive, bool selfOnly)
        {
            foreach (Component c in m_Components)
            {
                if (!c.m_Destroyed && c is T t) list.Add(t);
            }
            if (selfOnly) return;
            foreach (Transform child in m_Transform.m_Children)
            {
                GameObject go = child.m_GameObject;
                if (!go.m_Destroyed && (includeInactive || go.m_ActiveSelf)) go.Collect(list, includeInactive, false);
            }
        }

        /// <summary>First component `is T` on this object, then up through its parents.</summary>
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = m_Transform; t != null; t = t.m_Parent)
            {
                T c = t.m_GameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        /// <summary>A GameObject with MeshFilter (MeshPrimitives mesh), MeshRenderer and a MeshCollider.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            Mesh mesh = MeshPrimitives.Create(type);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>();
            go.AddComponent<MeshCollider>().sharedMesh = mesh;
            return go;
        }
    }
}
