// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (part of the Unity engine, which can't run here).

namespace UnityEngine
{
    /// <summary>Something attached to a GameObject; the GetComponent family forwards to the GameObject.</summary>
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.m_Transform;

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => m_GameObject.GetComponentInParent<T>(includeInactive);

        /// <summary>Not destroyed, on an active GameObject, and enabled if it is a Behaviour.</summary>
        internal bool ActiveAndEnabled => !m_Destroyed && m_GameObject.activeInHierarchy && (!(this is Behaviour b) || b.m_Enabled);
    }

    /// <summary>A component that can be enabled; `enabled` gates Update/LateUpdate and fires OnEnable/OnDisable.</summary>
    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (m_Destroyed || !m_Awoken) return;
                if (value && !m_EnableCalled && m_GameObject.activeInHierarchy) EngineLoop.SendEnable(this);
                else if (!value && m_EnableCalled) EngineLoop.SendDisable(this);
            }
        }

        public bool isActiveAndEnabled => ActiveAndEnabled;
    }
}
