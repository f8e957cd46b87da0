/*
 * Pairs a biome definition with a percentage weight. The Range attribute limits the value to 0–100
 * only in the inspector, not when it is set from code.
 */
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.PlanetFactory.HexSphere;
using ZenleVia.UnityUtils.Common.Attributes;
using System;
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    [Serializable]
    public struct BiomeEntry
    {
        [InlineInspector] public BiomeDefinition Biome;
        [Range(0f, 100f)] public float Percentage;
    }
}
