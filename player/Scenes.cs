using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.Video;
using ZenleVia.UnityUtils.Input;
using ZenleVia.UnityUtils.Runtime;
using static ZenleVia.PlanetFactory.Player.SceneKit;

namespace ZenleVia.PlanetFactory.Player
{
    /// <summary>
    /// The game's scenes, built in code the way the editor's scene files would hold them.
    /// </summary>
    public static class Scenes
    {
        /// <summary>Registers the builders of scene 0 (Bootstrapper) and scene 2 (Game) with the SceneManager.</summary>
        public static void Register()
        {
            SceneManager.RegisterSceneBuilder((int)SceneIndexes.Bootstrapper, BuildBootstrapper);
            SceneManager.RegisterSceneBuilder((int)SceneIndexes.Game, BuildGame);
        }

        /// <summary>Scene 0: the bootstrap with its intro video, and the systems that survive scene loads.</summary>
        public static void BuildBootstrapper()
        {
            GameObject input = Root("InputManager", typeof(InputManager));
            GameObject network = Root("NetworkManager", typeof(NetworkManager), typeof(UnityTransport),
                typeof(ClientConnectionHandler), typeof(NetworkShutdownHandler));
            GameObject audio = Root("AudioManager", typeof(AudioManager));
            GameObject particles = Root("ParticleManager", typeof(ParticleManager));
            GameObject bootstrapper = Root("Bootstrapper", typeof(VideoPlayer), typeof(Bootstrapper));
            var video = bootstrapper.GetComponent<VideoPlayer>();
            video.clip = Addressables.LoadAssetAsync<VideoClip>("Video/Intro").Task.Result;
            bootstrapper.GetComponent<Bootstrapper>().Set("introVideoPlayer", video);

            foreach (GameObject root in new[] { network, audio, particles })
            {
                Object.DontDestroyOnLoad(root);
            }
            foreach (GameObject root in new[] { input, network, audio, particles, bootstrapper })
            {
                root.SetActive(true);
            }
        }

        /// <summary>Scene 2: the menus over the game.</summary>
        public static void BuildGame()
        {
            GameObject console = Root("Console", typeof(UniTerminalInputMapSwitcher), typeof(UniTerminalShowcaseCommands));
            GameObject events = Root("EventSystem", typeof(EventSystem));
            console.SetActive(true);
            events.SetActive(true);
        }
    }
}
