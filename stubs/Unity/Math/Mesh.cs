// Stand-in for UnityEngine's Mesh and PrimitiveType (part of the Unity engine, which can't run here).
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum PrimitiveType
    {
        Sphere,
        Capsule,
        Cylinder,
        Cube,
        Plane,
        Quad,
    }

    /// <summary>Mesh data only (nothing is drawn): vertices, normals, uv, triangles per submesh and local bounds.</summary>
    public sealed class Mesh : Object
    {
        internal Vector3[] verts = new Vector3[0];
        private Vector3[] norms = new Vector3[0];
        private Vector2[] uvs = new Vector2[0];
        internal readonly List<int[]> subMeshes = new List<int[]> { new int[0] };

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;

        /// <summary>Local-space bounds; updated when vertices are set and by RecalculateBounds.</summary>
        public Bounds bounds { get; set; }

        /// <summary>A copy of the vertex positions; setting them recalculates the bounds.</summary>
        public Vector3[] vertices
        {
            get { return (Vector3[])verts.Clone(); }
            set
            {
                verts = (Vector3[])value.Clone();
                RecalculateBounds();
            }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])uvs.Clone(); }
            set { uvs = (Vector2[])value.Clone(); }
        }

        /// <summary>All submeshes' indices in order; setting makes a single submesh.</summary>
        public int[] triangles
        {
            get { return subMeshes.SelectMany(s => s).ToArray(); }
            // Indices are not checked against the vertex count here, unlike Unity, which rejects
            // triangles that reference vertices out of range.
            set
            {
                subMeshes.Clear();
                subMeshes.Add((int[])value.Clone());
            }
        }

        public int subMeshCount
        {
            get { return subMeshes.Count; }
            set
            {
                while (subMeshes.Count > value)
                {
                    subMeshes.RemoveAt(subMeshes.Count - 1);
                }
                while (subMeshes.Count < value)
                {
                    subMeshes.Add(new int[0]);
                }
            }
        }

        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();

        /// <summary>
        /// No count check against the vertices here, unlike Unity, which reports an error when the
        /// normal count differs from the vertex count.
        /// </summary>
        public void SetNormals(List<Vector3> inNormals) => norms = inNormals.ToArray();

        /// <summary>Only channel 0 (uv) is kept.</summary>
        public void SetUVs(int channel, List<Vector2> inUvs)
        {
            // Any channel other than 0 is silently dropped in this stub, unlike Unity, which
            // stores UVs for channels 0 to 7.
            if (channel == 0)
            {
                uvs = inUvs.ToArray();
            }
        }

        public void SetTriangles(List<int> inTriangles, int submesh) => SetTriangles(inTriangles.ToArray(), submesh);

        public void SetTriangles(int[] inTriangles, int submesh)
        {
            // A submesh index past the end grows the submesh list here, and bounds are left as
            // they were; Unity instead reports an out-of-bounds submesh error without setting
            // anything, and by default SetTriangles recalculates bounds.
            if (submesh >= subMeshes.Count)
            {
                subMeshCount = submesh + 1;
            }
            subMeshes[submesh] = (int[])inTriangles.Clone();
        }

        public void RecalculateBounds()
        {
            if (verts.Length == 0)
            {
                bounds = default;
                return;
            }
            Bounds b = new Bounds(verts[0], Vector3.zero);
            foreach (Vector3 v in verts)
            {
                b.Encapsulate(v);
            }
            bounds = b;
        }

        /// <summary>Per-vertex normals: the area-weighted average of the faces that index the vertex.</summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[verts.Length];
            foreach (int[] tris in subMeshes)
            {
                for (int i = 0; i + 2 < tris.Length; i += 3)
                {
                    Vector3 f = Vector3.Cross(verts[tris[i + 1]] - verts[tris[i]], verts[tris[i + 2]] - verts[tris[i]]);
                    n[tris[i]] += f;
                    n[tris[i + 1]] += f;
                    n[tris[i + 2]] += f;
                }
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            norms = n;
        }
    }

    /// <summary>Built-in primitive meshes for GameObject.CreatePrimitive (unit size, like Unity's).</summary>
    public static class MeshPrimitives
    {
        /// <summary>A new mesh for the primitive: a UV sphere of radius 0.5 for Sphere, a unit cube otherwise.</summary>
        public static Mesh Create(PrimitiveType type)
        {
            var v = new List<Vector3>();
            var t = new List<int>();
            if (type == PrimitiveType.Sphere)
            {
                const int lat = 8;
                const int lon = 16;
                for (int i = 0; i <= lat; i++)
                {
                    float th = Mathf.PI * i / lat;
                    for (int j = 0; j <= lon; j++)
                    {
                        float ph = 2f * Mathf.PI * j / lon;
                        v.Add(new Vector3(Mathf.Sin(th) * Mathf.Cos(ph), Mathf.Cos(th), Mathf.Sin(th) * Mathf.Sin(ph)) * 0.5f);
                    }
                }
                for (int i = 0; i < lat; i++)
                {
                    for (int j = 0; j < lon; j++)
                    {
                        int a = i * (lon + 1) + j;
                        int b = a + lon + 1;
                        t.AddRange(new[] { a, a + 1, b, a + 1, b + 1, b });
                    }
                }
            }
            else
            {
                // Every type other than Sphere yields this cube in the stub, whereas Unity builds
                // distinct Capsule, Cylinder, Plane and Quad meshes.
                Vector3[] dirs = { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
                foreach (Vector3 n in dirs)
                {
                    Quaternion q = Quaternion.FromToRotation(Vector3.back, n);
                    int s = v.Count;
                    v.Add(q * new Vector3(-0.5f, -0.5f, -0.5f));
                    v.Add(q * new Vector3(-0.5f, 0.5f, -0.5f));
                    v.Add(q * new Vector3(0.5f, 0.5f, -0.5f));
                    v.Add(q * new Vector3(0.5f, -0.5f, -0.5f));
                    t.AddRange(new[] { s, s + 1, s + 2, s, s + 2, s + 3 });
                }
            }
            var mesh = new Mesh { name = type.ToString() };
            mesh.SetVertices(v);
            mesh.SetTriangles(t, 0);
            // No UVs are set on these meshes, unlike Unity's built-in primitives, which carry
            // texture coordinates.
            mesh.RecalculateNormals();
            return mesh;
        }
    }
}
