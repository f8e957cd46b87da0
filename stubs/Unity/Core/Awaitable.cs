// Stand-in for UnityEngine.Awaitable (part of the Unity engine, which can't run here).
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    /// <summary>Awaitable frame waits; the continuation runs on the loop thread in the next frame.</summary>
    public class Awaitable
    {
        /// <summary>Completes on the next frame (EngineLoop.Step), on the loop thread.</summary>
        public static Awaitable NextFrameAsync(CancellationToken cancellationToken = default) => new Awaitable();

        public Awaiter GetAwaiter() => new Awaiter();

        /// <summary>Awaiter of <see cref="Awaitable"/>.</summary>
        public struct Awaiter : INotifyCompletion
        {
            public bool IsCompleted => false;

            public void OnCompleted(Action continuation) => EngineLoop.PostNextFrame(continuation);

            public void GetResult()
            {
            }
        }
    }
}
