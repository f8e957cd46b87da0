// Stand-in for Unity.Collections' Allocator (part of the Unity Collections package, which can't run here).
namespace Unity.Collections
{
    /// <summary>Memory allocator label; the stand-in uses managed memory, so it is only passed along.</summary>
    public enum Allocator
    {
        Invalid,
        None,
        Temp,
        TempJob,
        Persistent
    }
}
