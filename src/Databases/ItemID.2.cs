using Unity.Netcode;
using System;
using UnityEngine;

namespace ZenleVia.PlanetFactory.Databases
{
    /// <summary>
    /// Network-serializable item ID. Value 0 is reserved as invalid and marks empty stacks.
    /// </summary>
    public partial struct ItemID : INetworkSerializable, IEquatable<ItemID>
    {
    }
}
