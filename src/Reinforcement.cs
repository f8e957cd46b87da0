/*
 * Structure subtype that adds no behaviour of its own.
 */
using ZenleVia.UnityUtils.Common.Attributes;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class Reinforcement : Structure
    {
    }
}
