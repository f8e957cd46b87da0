/*
 * Runs the startup sequence. The item, structure and recipe databases load in parallel while an
 * optional intro video plays. It then checks that the databases and input manager exist before
 * loading the configured start scene. The video wait ends when the clip reaches its end or on any
 * key or a left click.
 */
using System;
using System.Threading.Tasks;
using ZenleVia.Logging;
using ZenleVia.PlanetFactory.Databases;
using ZenleVia.UnityUtils.Input;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

namespace ZenleVia.PlanetFactory
{
    /// <summary>
    /// The low order value makes this component's callbacks run ahead of components with the
    /// default order.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class Bootstrapper : MonoBehaviour
    {
        [SerializeField]
        private SceneIndexes startSceneIndex = SceneIndexes.Game;
        [SerializeField]
        private VideoPlayer introVideoPlayer;

        public static DLogCategory LogBootstrapper = new DLogCategory(
            nameof(Bootstrapper),
            Color.green
        );

        private async void Start()
        {
            DLogger.LogDev("Starting bootstrap...", this, LogBootstrapper);

            // All three loads start at once; the await below resumes only after every one of them
            // and the video have finished.
            Task dbTask = Task.WhenAll(
                ItemDatabase.Load("ItemDatabase"),
                TileContentDatabase.Load("StructureDatabase"),
                RecipeDatabase.Load("RecipeDatabase")
            );

            Task videoTask = Task.CompletedTask;
            if (introVideoPlayer != null)
            {
                DLogger.LogDev("Playing intro video while loading...", this, LogBootstrapper);
                videoTask = PlayVideoAsync(introVideoPlayer);
            }

            await Task.WhenAll(dbTask, videoTask);

            DLogger.LogDev("Validating systems...", this, LogBootstrapper);
            if (
                ItemDatabase.Instance == null ||
                TileContentDatabase.Instance == null ||
                RecipeDatabase.Instance == null ||
                InputManager.Instance == null
            )
            {
                DLogger.LogDevError("One or more systems failed to initialize.", this, LogBootstrapper);
                // On failure the error is logged and no scene is loaded, so the bootstrap scene
                // stays active.
                return;
            }

            DLogger.LogDev("All systems ready. Loading game scene.", this, LogBootstrapper);
            SceneManager.LoadScene((int)startSceneIndex);
        }

        private async Task PlayVideoAsync(VideoPlayer player)
        {
            var tcs = new TaskCompletionSource<bool>();
            // Declared before it is assigned so the lambda can refer to itself when unsubscribing.
            VideoPlayer.EventHandler onVideoFinished = null;
            onVideoFinished = vp =>
            {
                vp.loopPointReached -= onVideoFinished; // ensure only once
                tcs.TrySetResult(true);
            };
            player.loopPointReached += onVideoFinished;

            player.Play();

            // Checks input on each pass until the clip ends or is skipped; Task.Yield hands
            // control back between checks so the main thread isn't blocked.
            while (!tcs.Task.IsCompleted)
            {
                bool skipPressed = (Keyboard.current != null && Keyboard.current.anyKey.wasPressedThisFrame)
                                    || (Mouse.current != null && Mouse.current.leftButton.wasPressedThisFrame);

                if (skipPressed)
                {
                    // The handler is removed before stopping so only the skip path settles the
                    // task; TrySetResult tolerates a second completion either way.
                    player.loopPointReached -= onVideoFinished;
                    player.Stop();
                    tcs.TrySetResult(true);
                    break;
                }

                await Task.Yield();
            }

            await tcs.Task;
        }
    }
}
