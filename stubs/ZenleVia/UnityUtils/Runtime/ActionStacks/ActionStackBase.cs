// Replacement for the maker's library class ZenleVia.UnityUtils.Runtime.ActionStacks.ActionStackBase, written from the callers in src/.
using System.Collections.Generic;
using UnityEngine;
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;

namespace ZenleVia.UnityUtils.Runtime.ActionStacks
{
    /// <summary>
    /// A stack of actions where only the top one runs. Each frame the top gets OnUpdate (in Update) and
    /// OnLateUpdate (in LateUpdate) and is popped once IsDone is true. After a pop the action underneath
    /// begins again (OnBegin, OnActionBegun).
    /// </summary>
    public abstract class ActionStackBase<TAction> : MonoBehaviour where TAction : IAction
    {
        private readonly Stack<TAction> actions = new Stack<TAction>();
        private readonly HashSet<TAction> initialized = new HashSet<TAction>();

        /// <summary>Raised when an action becomes the top: when pushed, and when uncovered by a pop.</summary>
        public event System.Action<IAction> OnActionBegun;
        /// <summary>Raised when the top action is covered by a push.</summary>
        public event System.Action<IAction> OnActionInterrupted;
        /// <summary>Raised after an action left the stack (IsEmpty and Actions already reflect it).</summary>
        public event System.Action<IAction> OnActionPopped;

        /// <summary>All actions, top first.</summary>
        public IReadOnlyCollection<TAction> Actions => actions;
        public bool IsEmpty => actions.Count == 0;
        /// <summary>The top action, or default when empty.</summary>
        public TAction CurrentAction => actions.Count > 0 ? actions.Peek() : default;
        public TAction CurrentActionTyped => CurrentAction;

        /// <summary>
        /// Interrupts the current top, then pushes the action; OnInitialize runs on its first push, and again only if reinitializeAction.
        /// </summary>
        public virtual void PushAction(TAction action, bool reinitializeAction = true)
        {
            if (actions.Count > 0)
            {
                TAction top = actions.Peek();
                top.OnInterrupt();
                OnActionInterrupted?.Invoke(top);
            }
            actions.Push(action);
            if (initialized.Add(action) || reinitializeAction) action.OnInitialize();
            action.OnBegin();
            OnActionBegun?.Invoke(action);
        }

        /// <summary>
        /// Pops and finishes the top action; the one underneath begins again.
        /// </summary>
        public void PopAction()
        {
            if (actions.Count == 0) return;
            TAction popped = actions.Pop();
            popped.OnFinish();
            OnActionPopped?.Invoke(popped);
            if (actions.Count == 0) return;
            TAction top = actions.Peek();
            top.OnBegin();
            OnActionBegun?.Invoke(top);
        }

        protected virtual void Update()
        {
            if (actions.Count == 0) return;
            TAction top = actions.Peek();
            if (!top.IsDone) top.OnUpdate();
            PopIfDone(top);
        }

        protected virtual void LateUpdate()
        {
            if (actions.Count == 0) return;
            TAction top = actions.Peek();
            if (!top.IsDone) top.OnLateUpdate();
            PopIfDone(top);
        }

        private void PopIfDone(TAction top)
        {
            if (top.IsDone && actions.Count > 0 && ReferenceEquals(actions.Peek(), top)) PopAction();
        }
    }
}
