/*
 * Adds drill animation to the inherited resource collecting: any tile counts as valid, and while
 * working each frame jitters the body and counter-rotates two parts.
 */
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere.Tiles;
using Unity.Netcode;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class Drill : ResourceCollector
    {
        [SerializeField] private Transform drillBit;
        [SerializeField] private Transform drillPart1;
        [SerializeField] private Transform drillBody;

        protected override bool IsOnValidTile()
        {
            return true;
        }

        protected override void Update()
        {
            base.Update();

            if(!IsWorking)
                return;

            // Noise lies roughly in 0..1, so the body drifts up to about 0.01 units per axis.
            float vibrationStrength = 0.01f;

            drillBody.localPosition = new Vector3(
                Mathf.PerlinNoise(Time.time * 5, 0) * vibrationStrength,
                Mathf.PerlinNoise(0, Time.time * 5) * vibrationStrength,
                Mathf.PerlinNoise(Time.time * 5, Time.time * 5) * vibrationStrength
            );

            float degreesPerSecond = 320;
            // Scaled by deltaTime, so at 60 fps each frame turns about 5.3 degrees.
            drillBit.Rotate(Vector3.forward, degreesPerSecond * Time.deltaTime, Space.Self);
            drillPart1.Rotate(Vector3.forward, -degreesPerSecond * Time.deltaTime, Space.Self);
        }
    }
}
