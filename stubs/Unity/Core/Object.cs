// Stand-in for UnityEngine.Object (part of the Unity engine, which can't run here): fake null, deferred Destroy, Instantiate, Find*.
using System;
using System.Collections.Generic;
using System.Threading;

namespace UnityEngine
{
    /// <summary>Sort mode of FindObjectsByType (the stand-in always returns creation order).</summary>
    public enum FindObjectsSortMode { None, InstanceID }

    /// <summary>Whether FindObjectsByType includes objects on inactive GameObjects.</summary>
    public enum FindObjectsInactive { Exclude, Include }

    /// <summary>
    /// Base of every engine object. Once destroyed it compares equal to null (==, != and implicit bool).
    /// </summary>
    public class Object
    {
        private static int s_NextId;
        private readonly int m_InstanceId = Interlocked.Increment(ref s_NextId);
        internal string m_Name = "";
        internal bool m_Destroyed, m_Awoken, m_EnableCalled, m_Started, m_DestroyQueued;
        internal int m_Seq;

        /// <summary>The object's name; a component reads and writes its GameObject's name.</summary>
        public string name
        {
            get => this is Component c && c.m_GameObject != null ? c.m_GameObject.m_Name : m_Name;
            set
            {
                if (this is Component c && c.m_GameObject != null) c.m_GameObject.m_Name = value;
                else m_Name = value;
            }
        }

        /// <summary>A unique id per object.</summary>
        public int GetInstanceID() => m_InstanceId;

        public override string ToString() => m_Destroyed ? "null" : $"{name} ({GetType().FullName})";

        public static bool operator ==(Object a, Object b)
        {
            bool an = a is null || a.m_Destroyed, bn = b is null || b.m_Destroyed;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !(o is null) && !o.m_Destroyed;

        public override bool Equals(object other) => ReferenceEquals(this, other) || (other is null && m_Destroyed);

        public override int GetHashCode() => m_InstanceId;

        /// <summary>Destroys the object at the end of the current frame (a GameObject takes its children along).</summary>
        public static void Destroy(Object obj)
        {
            if (obj is null || obj.m_Destroyed || obj.m_DestroyQueued) return;
            obj.m_DestroyQueued = true;
            EngineLoop.s_DestroyQueue.Add(obj);
        }

        /// <summary>Keeps the object's root GameObject alive across SceneManager.LoadScene.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        /// <summary>Clones the object (a GameObject with its hierarchy); the clone is a scene root.</summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            Transform t = Cloner.TransformOf(original);
            return (T)Cloner.Clone(original, null, true, t?.position, t?.rotation);
        }

        /// <summary>Clones under <paramref name="parent"/>, keeping the original's local position, rotation and scale.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        /// <summary>Clones under <paramref name="parent"/>; with worldPositionStays the world pose of the original is kept.</summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            Transform t = Cloner.TransformOf(original);
            return worldPositionStays
                ? (T)Cloner.Clone(original, parent, true, t?.position, t?.rotation)
                : (T)Cloner.Clone(original, parent, false, null, null);
        }

        /// <summary>Clones as a scene root at the given world position and rotation.</summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)Cloner.Clone(original, null, true, position, rotation);

        /// <summary>First object of type T on an active GameObject in the scenes (prefabs excluded).</summary>
        public static T FindFirstObjectByType<T>() where T : Object
        {
            T[] all = FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            return all.Length > 0 ? all[0] : null;
        }

        /// <summary>Every object of type T on active GameObjects in the scenes.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        /// <summary>Every object of type T in the scenes, optionally including inactive GameObjects (never prefabs).</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in EngineLoop.s_GameObjects.ToArray())
            {
                if (go.m_Destroyed || !go.IsInScene) continue;
                if (findObjectsInactive == FindObjectsInactive.Exclude && !go.activeInHierarchy) continue;
                if (go is T g) result.Add(g);
                foreach (Component c in go.m_Components)
                {
                    if (!c.m_Destroyed && c is T tc) result.Add(tc);
                }
            }
            return result.ToArray();
        }
    }
}
