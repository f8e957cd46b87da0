// Replacement for the maker's library bounds helpers (TransformUtils) of ZenleVia.UnityUtils.Common, written from the callers in src/.
using UnityEngine;

namespace ZenleVia.UnityUtils.Common
{
    /// <summary>
    /// Bounds of an object's visuals, taken from the sharedMesh bounds of every MeshFilter in its hierarchy.
    /// </summary>
    public static class TransformUtils
    {
        /// <summary>
        /// Bounds in the object's own local space (active meshes only); Bounds(zero, zero) when it has none.
        /// </summary>
        public static Bounds GetLocalBounds(this Transform transform) => Collect(transform, false, transform, out _);

        /// <summary>
        /// World-space bounds; Bounds(position, zero) when the object has no meshes.
        /// </summary>
        public static Bounds GetObjectBounds(Transform transform, bool includeInactive)
        {
            Bounds bounds = Collect(transform, includeInactive, null, out bool found);
            return found ? bounds : new Bounds(transform.position, Vector3.zero);
        }

        /// <summary>
        /// World centre of the object's mesh bounds, or its position when it has no meshes.
        /// </summary>
        public static Vector3 GetObjectCenter(this Transform transform, bool includeInactive = false) => GetObjectBounds(transform, includeInactive).center;

        private static Bounds Collect(Transform root, bool includeInactive, Transform space, out bool found)
        {
            found = false;
            Vector3 min = Vector3.zero, max = Vector3.zero;
            foreach (MeshFilter filter in root.GetComponentsInChildren<MeshFilter>(includeInactive))
            {
                Mesh mesh = filter.sharedMesh;
                if (mesh == null) continue;
                Bounds b = mesh.bounds;
                Vector3 e = b.size * 0.5f;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = b.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    Vector3 p = filter.transform.TransformPoint(corner);
                    if (space != null) p = space.InverseTransformPoint(p);
                    if (!found)
                    {
                        min = max = p;
                        found = true;
                        continue;
                    }
                    min = new Vector3(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y), Mathf.Min(min.z, p.z));
                    max = new Vector3(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y), Mathf.Max(max.z, p.z));
                }
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }
    }
}
