// Stand-in for UnityEngine.Rendering's IndexFormat (part of the Unity engine, which can't run here).
namespace UnityEngine.Rendering
{
    /// <summary>Mesh index width (recorded only).</summary>
    public enum IndexFormat
    {
        UInt16,
        UInt32,
    }
}
