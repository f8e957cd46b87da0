// Stand-in for UnityEngine's Camera (part of the Unity engine, which can't run here).
using System;

namespace UnityEngine
{
    /// <summary>A perspective camera over the Screen (1920x1080 by default); nothing is rendered.</summary>
    public class Camera : Behaviour
    {
        /// <summary>Vertical field of view in degrees.</summary>
        [field: SerializeField] public float fieldOfView { get; set; } = 60f;
        [field: SerializeField] public float nearClipPlane { get; set; } = 0.3f;

        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        /// <summary>The first enabled camera on an active object tagged "MainCamera", else the first enabled one, else null.</summary>
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in FindObjectsByType<Camera>(FindObjectsSortMode.InstanceID))
                {
                    if (!c.enabled || !c.gameObject.activeInHierarchy)
                    {
                        continue;
                    }
                    if (c.gameObject.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                    first ??= c;
                }
                return first;
            }
        }

        private float TanHalfFov => MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        /// <summary>Screen pixel (x, y from bottom-left) of a world point; z is its depth in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 c = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = TanHalfFov;
            return new Vector3(
                (c.x / (c.z * tan * aspect) * 0.5f + 0.5f) * pixelWidth,
                (c.y / (c.z * tan) * 0.5f + 0.5f) * pixelHeight,
                c.z);
        }

        /// <summary>The ray from the near plane through a screen pixel (z ignored).</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float tan = TanHalfFov;
            Vector3 d = new Vector3((pos.x / pixelWidth * 2f - 1f) * tan * aspect, (pos.y / pixelHeight * 2f - 1f) * tan, 1f);
            Quaternion rot = transform.rotation;
            return new Ray(transform.position + rot * (d * nearClipPlane), rot * d);
        }
    }
}
