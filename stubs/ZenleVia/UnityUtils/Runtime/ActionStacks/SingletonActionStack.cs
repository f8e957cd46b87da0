// Replacement for the maker's library class ZenleVia.UnityUtils.Runtime.ActionStacks.SingletonActionStack, written from the callers in src/.
using UnityEngine;
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;

namespace ZenleVia.UnityUtils.Runtime.ActionStacks
{
    /// <summary>
    /// An action stack reachable through the static Main (set in Awake, or found in the scene when asked first).
    /// </summary>
    public abstract class SingletonActionStack<TSelf, TAction> : ActionStackBase<TAction>
        where TSelf : SingletonActionStack<TSelf, TAction>
        where TAction : IAction
    {
        private static TSelf main;

        public static TSelf Main => main != null ? main : main = FindFirstObjectByType<TSelf>();

        /// <summary>When true (the default) the stack's GameObject survives scene loads.</summary>
        protected virtual bool PersistAcrossScenes => true;

        protected virtual void Awake()
        {
            main = (TSelf)this;
            if (PersistAcrossScenes) DontDestroyOnLoad(gameObject);
        }
    }
}
