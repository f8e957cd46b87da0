// Stand-in for UnityEngine.ScriptableObject (part of the Unity engine, which can't run here).
using System;

namespace UnityEngine
{
    /// <summary>A data asset. Gets Awake/OnEnable when created and OnDisable/OnDestroy when destroyed (also by EngineLoop.Reset).</summary>
    public class ScriptableObject : Object
    {
        protected ScriptableObject()
        {
            lock (EngineLoop.s_Scriptables) EngineLoop.s_Scriptables.Add(this);
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        /// <summary>Creates the asset (field initialisers run) and sends Awake and OnEnable.</summary>
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = CreateWithoutMessages(type);
            EngineLoop.AwakeScriptable(so);
            return so;
        }

        /// <summary>For the asset loader: create, fill the fields, then call <see cref="SendAwakeAndEnable"/>.</summary>
        internal static ScriptableObject CreateWithoutMessages(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);

        /// <summary>Sends Awake and OnEnable, as Unity does once an asset is loaded.</summary>
        internal void SendAwakeAndEnable() => EngineLoop.AwakeScriptable(this);
    }
}
