/*
 * Sizes an atmosphere mesh around a planet and passes the planet radius, atmosphere radius and
 * planet position to its shader. InitializeComponent has to run before GenerateComponent, which
 * reads the planet's radius, and Update does nothing until then.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class PlanetAtmosphereController : MonoBehaviour, IPlanetComponent
    {
        [SerializeField] private MeshRenderer atmosphereMeshRenderer;
        /// <summary>
        /// For a radius of 50, the default 1.2 gives an atmosphere radius of 60 and a mesh scale of
        /// 120.
        /// </summary>
        [SerializeField] private float atmosphereHeightMultiplier = 1.2f; // 20% larger than planet

        private NetworkPlanet planet;

        public void InitializeComponent(NetworkPlanet planet)
        {
            this.planet = planet;
        }

        public void GenerateComponent(System.Random rng, bool isServer)
        {
            float radius = planet.HexSphere.Radius;
            float atmosphereRadius = radius * atmosphereHeightMultiplier;

            // Scale mesh
            atmosphereMeshRenderer.transform.localScale = Vector3.one * radius * 2f * atmosphereHeightMultiplier;

            // Set shader properties
            MaterialPropertyBlock block = new MaterialPropertyBlock();
            // Reading the renderer's block first keeps the other properties already set on it.
            atmosphereMeshRenderer.GetPropertyBlock(block);
            block.SetFloat("_PlanetRadius", radius);
            block.SetFloat("_AtmosphereRadius", atmosphereRadius);
            atmosphereMeshRenderer.SetPropertyBlock(block);
        }

        /// <summary>
        /// The position is pushed every frame because the planet can move, once
        /// InitializeComponent has given the planet.
        /// </summary>
        private void Update()
        {
            if (planet == null)
                return;

            // Keep shader centered on planet
            Vector3 planetPos = planet.transform.position;

            MaterialPropertyBlock block = new MaterialPropertyBlock();
            atmosphereMeshRenderer.GetPropertyBlock(block);
            block.SetVector("_PlanetPosition", planetPos);
            atmosphereMeshRenderer.SetPropertyBlock(block);
        }
    }
}
