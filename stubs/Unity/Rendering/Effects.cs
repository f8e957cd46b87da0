// Stand-in for UnityEngine's ParticleSystem, Light, Sprite and UnityEngine.Audio's AudioResource (part of the Unity engine, which can't run here).
namespace UnityEngine
{
    /// <summary>A particle effect; nothing is emitted.</summary>
    public sealed class ParticleSystem : Component
    {
        /// <summary>Length of one cycle in seconds.</summary>
        [field: SerializeField] public float duration { get; set; } = 1f;
    }

    /// <summary>A light.</summary>
    public class Light : Behaviour
    {
    }

    /// <summary>A blank sprite; only its name matters.</summary>
    public sealed class Sprite : Object
    {
    }
}

namespace UnityEngine.Audio
{
    /// <summary>A blank audio asset.</summary>
    public class AudioResource : Object
    {
    }
}
