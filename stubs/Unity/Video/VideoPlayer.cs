// Stand-in for UnityEngine.Video's VideoPlayer and VideoClip (part of the Unity engine, which can't run here).
namespace UnityEngine.Video
{
    /// <summary>A blank clip: only its length in seconds.</summary>
    public class VideoClip : Object
    {
        public double length = 3;
    }

    /// <summary>
    /// Plays its clip (nothing is shown) for clip.length seconds of game time while active and enabled,
    /// then stops and raises loopPointReached.
    /// </summary>
    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;

        public VideoClip clip;

        private double elapsed;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            elapsed = 0;
            isPlaying = true;
            EngineLoop.BeforeFrame -= Tick;
            EngineLoop.BeforeFrame += Tick;
        }

        public void Stop()
        {
            isPlaying = false;
            EngineLoop.BeforeFrame -= Tick;
        }

        private void Tick()
        {
            if (this == null)
            {
                Stop();
                return;
            }
            if (isActiveAndEnabled && (elapsed += Time.deltaTime) >= (clip != null ? clip.length : 0))
            {
                Stop();
                loopPointReached?.Invoke(this);
            }
        }
    }
}
