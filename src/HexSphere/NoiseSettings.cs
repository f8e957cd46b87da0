/*
 * Defines the tunable parameters of layered noise and a static evaluator that sums octaves of
 * Unity Perlin noise sampled on two planes. Evaluate only reads its settings, so one instance can
 * feed many points.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    [System.Serializable]
    public class NoiseSettings
    {
        [Tooltip("Controls the overall scale of the noise features. Larger values = smaller, more frequent features.")]
        public float scale = 1f;

        [Tooltip("An offset for the noise sampling, allowing you to get different noise patterns (like a world seed).")]
        public Vector3 offset;

        [Tooltip("How many layers of noise to stack. More octaves add more detail.")]
        [Range(1, 8)]
        public int octaves = 4;

        [Tooltip("How much detail is added with each octave. (Frequency multiplier)")]
        [Range(1f, 4f)]
        public float lacunarity = 2f;

        [Tooltip("How much each octave contributes to the overall shape. (Amplitude multiplier)")]
        [Range(0.0f, 1f)]
        public float persistence = 0.5f;

        [Tooltip("A multiplier for the final noise value to control the height of mountains and depth of canyons.")]
        public float strength = 0.5f;


        public NoiseSettings() { }
        /// <summary>
        /// Copies every field; offset is a struct, so the copy shares nothing with reference.
        /// </summary>
        public NoiseSettings(NoiseSettings reference)
        {
            this.scale = reference.scale;
            this.octaves = reference.octaves;
            this.lacunarity = reference.lacunarity;
            this.persistence = reference.persistence;
            this.strength = reference.strength;
            this.offset = reference.offset;
        }
    }

    public static class Noise
    {
        public static float Evaluate(Vector3 point, NoiseSettings settings)
        {
            float noiseValue = 0;
            float frequency = settings.scale;
            float amplitude = 1f;
            // maxValue sums the amplitudes actually used and is the final divisor, so at least one
            // octave is needed.
            float maxValue = 0;

            for (int i = 0; i < settings.octaves; i++)
            {
                // Sample two 2D noise planes (XY and YZ) and average them
                float v1 = Mathf.PerlinNoise((point.x + settings.offset.x) * frequency, (point.y + settings.offset.y) * frequency);
                float v2 = Mathf.PerlinNoise((point.y + settings.offset.y) * frequency, (point.z + settings.offset.z) * frequency);
                // (v1 + v2) / 2 * 2 - 1 reduces to v1 + v2 - 1, so two samples of 0.5 give 0.
                float perlin = (v1 + v2) / 2 * 2 - 1; // Remap from [0,1] to [-1,1]

                // Add the noise value, scaled by the current amplitude
                noiseValue += perlin * amplitude;
                maxValue += amplitude; // Keep track of the max possible value

                // Prepare for the next octave
                frequency *= settings.lacunarity;
                // With the defaults (scale 1, lacunarity 2, persistence 0.5, 4 octaves)
                // frequencies are 1, 2, 4, 8 and amplitudes 1, 0.5, 0.25, 0.125, so maxValue is
                // 1.875 and dividing by it keeps the sum near -1..1 before strength scales it.
                amplitude *= settings.persistence;
            }

            // Normalize and apply overall strength
            return (noiseValue / maxValue) * settings.strength;
        }
    }
}
