/*
 * Sets one material slot on the first child renderer so a port shows as an input or an output.
 * Awake caches that renderer, and SetPortVisual does nothing before it is cached or when none
 * exists.
 */
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    public class ConnectionPort : MonoBehaviour
    {
        [Header("Materials")]
        [SerializeField] private Material inputPortMaterial;
        [SerializeField] private Material outputPortMaterial;
        [SerializeField] private int materialIndex;

        private Renderer rend;

        private void Awake()
        {
            rend = GetComponentInChildren<Renderer>();
        }

        public void SetPortVisual(bool isOutput)
        {
            if (rend == null) return;
            Material[] mats = rend.materials;
            // If materialIndex is past the last slot, the renderer is left untouched.
            if (mats.Length <= materialIndex) return;

            mats[materialIndex] = isOutput ? outputPortMaterial : inputPortMaterial;
            rend.materials = mats; // Re-assign to trigger update
        }
    }
}
