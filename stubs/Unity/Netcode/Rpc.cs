// Stand-in for Netcode for GameObjects' RPC attribute and parameters (part of the Unity Netcode package, which can't run here).
using System;

namespace Unity.Netcode
{
    /// <summary>Who runs an [Rpc] method. In the stand-in the method simply runs where it is called.</summary>
    public enum SendTo
    {
        Owner,
        NotOwner,
        Server,
        NotServer,
        Me,
        NotMe,
        Everyone,
        ClientsAndHost,
        Authority,
        NotAuthority,
        SpecifiedInParams
    }

    /// <summary>Marks a remote procedure call. Without code weaving, calling the method runs it locally at once.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute(SendTo target)
        {
        }
    }

    /// <summary>Parameters of an [Rpc] call; the default reads as sent by the host (client 0).</summary>
    public struct RpcParams
    {
        public RpcReceiveParams Receive;
    }

    public struct RpcReceiveParams
    {
        public ulong SenderClientId;
    }
}
