/*
 * Resource collector that is valid on any tile; while working, it spins its arm at 180 degrees per
 * second and its saw three times faster.
 */
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class WoodCutter : ResourceCollector
    {
        [SerializeField] private Transform armTransform;
        [SerializeField] private Transform sawTransform;

        protected override bool IsOnValidTile() => true;

        protected override void Update()
        {
            base.Update();

            // A collector that is not working keeps its arm and saw still.
            if (!IsWorking) return;

            float armRotationSpeed = 180f;
            armTransform.Rotate(Vector3.up, armRotationSpeed * Time.deltaTime, Space.Self);
            sawTransform.Rotate(Vector3.up, armRotationSpeed * 3f * Time.deltaTime, Space.Self);
        }
    }
}
