// Stand-in for UnityEngine's Renderer, MeshRenderer and MeshFilter (part of the Unity engine, which can't run here).
using System;

namespace UnityEngine
{
    /// <summary>Holds materials and a property block; nothing is drawn.</summary>
    public class Renderer : Component
    {
        private readonly MaterialPropertyBlock block = new MaterialPropertyBlock();

        /// <summary>The stored materials (one per submesh).</summary>
        [field: SerializeField] public Material[] sharedMaterials { get; set; } = new Material[0];

        /// <summary>The materials as an array copy; assign the array back after editing it.</summary>
        public Material[] materials
        {
            get { return (Material[])sharedMaterials.Clone(); }
            set { sharedMaterials = (Material[])value.Clone(); }
        }

        /// <summary>The first material; setting replaces the first slot.</summary>
        public Material material
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set
            {
                if (sharedMaterials.Length == 0)
                {
                    sharedMaterials = new Material[1];
                }
                sharedMaterials[0] = value;
            }
        }

        /// <summary>Copies the renderer's stored property values into dest (after clearing it).</summary>
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(block);

        /// <summary>Stores a copy of the block's values.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block.CopyFrom(properties);
    }

    public class MeshRenderer : Renderer
    {
    }

    /// <summary>Holds the mesh of its GameObject.</summary>
    public sealed class MeshFilter : Component
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }

        /// <summary>The mesh; a new empty one is created when none is set.</summary>
        public Mesh mesh
        {
            get { return sharedMesh ??= new Mesh(); }
            set { sharedMesh = value; }
        }
    }
}
