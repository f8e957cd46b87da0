/*
 * Holds height, temperature and moisture noise settings as an asset; each getter returns a fresh
 * copy through the NoiseSettings copy constructor, so callers can alter the result without
 * changing the asset.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory.HexSphere
{
    /// <summary>
    /// Contains detailed noise settings for terrain, humidity, and temperature generation processes.
    /// </summary>
    [CreateAssetMenu(fileName = "NoiseProfile", menuName = "Scriptable Objects/NoiseProfile")]
    public class NoiseProfile : ScriptableObject
    {
        [SerializeField] private NoiseSettings heightNoise;
        [SerializeField] private NoiseSettings temperatureNoise;
        [SerializeField] private NoiseSettings moistureNoise;

        public NoiseSettings HeightNoise => new(heightNoise);
        public NoiseSettings TemperatureNoise => new(temperatureNoise);
        public NoiseSettings MoistureNoise => new(moistureNoise);

    }
}
