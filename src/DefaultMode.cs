/*
 * An ActionStack action whose IsDone is always false, so it never reports completion.
 */
using ZenleVia.UnityUtils.Runtime.ActionStacks.Actions;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class DefaultMode : Action
    {
        public override bool IsDone => false;
    }
}
