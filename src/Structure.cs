/*
 * Networked tile content with empty virtual Awake and Update hooks for subtypes to extend.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class Structure : NetworkTileContentBase, IStructure
    {
        protected virtual void Awake() { }
        protected virtual void Update() { }
    }
}
