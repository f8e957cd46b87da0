// Stand-in for UnityEngine's Physics and RaycastHit (part of the Unity engine, which can't run here).
using System;

namespace UnityEngine
{
    /// <summary>Result of a raycast.</summary>
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }

        /// <summary>Index of the hit triangle over all submeshes in order.</summary>
        public int triangleIndex { get; set; }
    }

    /// <summary>Raycasts against the sharedMesh of every enabled MeshCollider on an active object (both faces count).</summary>
    public static class Physics
    {
        /// <summary>Every layer except 2 ("Ignore Raycast").</summary>
        public const int DefaultRaycastLayers = -5;

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) =>
            Raycast(ray, out _, maxDistance, layerMask);

        /// <summary>The nearest hit within maxDistance on a collider whose layer is in layerMask.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            float best = maxDistance;
            bool found = false;
            foreach (MeshCollider mc in Object.FindObjectsByType<MeshCollider>(FindObjectsSortMode.None))
            {
                Mesh mesh = mc.sharedMesh;
                if (!mc.enabled || mesh == null || ((1 << mc.gameObject.layer) & layerMask) == 0)
                {
                    continue;
                }
                Transform t = mc.transform;
                // Intersect in local space; the ray parameter stays the world distance because the local direction
                // is the image of the unit world direction.
                Vector3 o = t.InverseTransformPoint(ray.origin);
                Vector3 d = t.InverseTransformPoint(ray.origin + ray.direction) - o;
                if (!mesh.bounds.IntersectRay(new Ray(o, d), out _))
                {
                    continue;
                }
                Vector3[] v = mesh.verts;
                int triBase = 0;
                foreach (int[] tris in mesh.subMeshes)
                {
                    for (int i = 0; i + 2 < tris.Length; i += 3)
                    {
                        Vector3 v0 = v[tris[i]];
                        Vector3 e1 = v[tris[i + 1]] - v0;
                        Vector3 e2 = v[tris[i + 2]] - v0;
                        Vector3 p = Vector3.Cross(d, e2);
                        float det = Vector3.Dot(e1, p);
                        if (MathF.Abs(det) < 1e-12f)
                        {
                            continue;
                        }
                        float inv = 1f / det;
                        Vector3 s = o - v0;
                        float u = Vector3.Dot(s, p) * inv;
                        if (u < 0f || u > 1f)
                        {
                            continue;
                        }
                        Vector3 q = Vector3.Cross(s, e1);
                        float w = Vector3.Dot(d, q) * inv;
                        if (w < 0f || u + w > 1f)
                        {
                            continue;
                        }
                        float dist = Vector3.Dot(e2, q) * inv;
                        if (dist < 0f || dist > best)
                        {
                            continue;
                        }
                        best = dist;
                        found = true;
                        Vector3 w0 = t.TransformPoint(v0);
                        hitInfo = new RaycastHit
                        {
                            point = ray.GetPoint(dist),
                            normal = Vector3.Cross(t.TransformPoint(v0 + e1) - w0, t.TransformPoint(v0 + e2) - w0).normalized,
                            distance = dist,
                            collider = mc,
                            triangleIndex = triBase + i / 3,
                        };
                    }
                    triBase += tris.Length / 3;
                }
            }
            return found;
        }
    }
}
