// Stand-in for UnityEngine's Collider, MeshCollider, Rigidbody and ForceMode (part of the Unity engine, which can't run here).
namespace UnityEngine
{
    /// <summary>Base of colliders; only MeshCollider takes part in Physics.Raycast.</summary>
    public class Collider : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;
    }

    /// <summary>A collider whose shape is sharedMesh under the GameObject's transform.</summary>
    public class MeshCollider : Collider
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
    }

    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange,
    }

    /// <summary>Rigid body values only; there is no simulation and AddForce does nothing.</summary>
    public class Rigidbody : Component
    {
        public Vector3 linearVelocity { get; set; }
        [field: SerializeField] public bool useGravity { get; set; } = true;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { }
    }
}
