using ZenleVia.UnityUtils.Runtime.ActionStacks;
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using Unity.Netcode;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// A player mode that lives as a NetworkBehaviour on the player object and runs as an action on the
    /// player's ActionStack. The hooks do nothing by default.
    /// </summary>
    public abstract class NetActionBehaviour : NetworkBehaviour, IAction
    {
        public bool IsDone { get; protected set; }

        public virtual void OnInitialize() { }
        public virtual void OnBegin() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnInterrupt() { }
        public virtual void OnFinish() { }

        /// <summary>
        /// Toggles this mode: pops it when it is already on top of the player's ActionStack, otherwise
        /// pushes it. <paramref name="args"/> is optional start data; null means none.
        /// </summary>
        public void PushOrExit(object args)
        {
            ActionStack stack = GetComponent<ActionStack>();
            if (ReferenceEquals(stack.CurrentAction, this))
                stack.PopAction();
            else
                stack.PushAction(this);
        }
    }
}
