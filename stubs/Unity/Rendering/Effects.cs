// Stand-in for UnityEngine's ParticleSystem, Light, Sprite and UnityEngine.Audio's AudioResource (part of the Unity engine, which can't run here).
namespace UnityEngine
{
    /// <summary>A particle effect that only tracks whether it plays; nothing is emitted.</summary>
    public sealed class ParticleSystem : Component
    {
        /// <summary>Length of one cycle in seconds.</summary>
        [field: SerializeField] public float duration { get; set; } = 1f;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    /// <summary>A light (values only).</summary>
    public class Light : Behaviour
    {
        [field: SerializeField] public Color color { get; set; } = Color.white;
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
