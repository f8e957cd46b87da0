using ZenleVia.UnityUtils.Common.Attributes;
using UnityEngine;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// Turns the directional light so it shines from the camera toward the sun position, keeping
    /// the viewed side lit.
    /// </summary>
    public class SunLightFollow : MonoBehaviour
    {
        [InfoBox("Probably always 0,0,0")]
        [SerializeField] private Vector3 sunPosition = new Vector3(0f, 0f, 0f);

        private CameraManager cameraManager;

        void Start()
        {
            cameraManager = CameraManager.Instance;
        }

        void Update()
        {
            // Nothing happens when no CameraManager existed at Start.
            if (cameraManager == null) return;

            Vector3 lightDir = sunPosition - cameraManager.TargetCamera.transform.position;
            transform.rotation = Quaternion.LookRotation(lightDir.normalized);
        }
    }
}
