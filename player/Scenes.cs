/*
 * Builds the Bootstrapper and Game scenes in code and registers each builder with the SceneManager
 * under its scene index. Each builder first creates inactive roots with Root. It then fills their
 * serialized references with Set, loading prefabs through Addressables. Last, it switches the
 * roots on in the listed order, so each root's components wake in that order with their references
 * already in place. BuildMenus chains Set calls on each menu and gives the submenus to the main
 * menu.
 */
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Video;
using ZenleVia.UnityUtils.Input;
using ZenleVia.UnityUtils.Runtime;
using static ZenleVia.PlanetFactory.Player.SceneKit;

namespace ZenleVia.PlanetFactory.Player
{
    /// <summary>
    /// The game's scenes, built in code the way the editor's scene files would hold them.
    /// </summary>
    public static partial class Scenes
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
            // The clip is a VideoClip made in code and named Intro.
            video.clip = new VideoClip { name = "Intro" };
            bootstrapper.GetComponent<Bootstrapper>().Set("introVideoPlayer", video);

            // The network, audio and particle managers are kept across scene loads; the input
            // manager and the bootstrapper belong to this scene only.
            foreach (GameObject root in new[] { network, audio, particles })
            {
                Object.DontDestroyOnLoad(root);
            }
            // Roots are switched on in this order, the input manager first and the bootstrapper
            // last.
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
            GameObject interaction = Root("InteractionManager", typeof(InteractionManager));
            GameObject players = Root("PlayerManager", typeof(NetworkObject), typeof(PlayerManager));
            // Prefab gives null when the asset or its component is missing, and Set stores that
            // null without complaint.
            players.GetComponent<PlayerManager>().Set("playerPrefab", Prefab<NetworkPlayer>("Prefabs/Player"));
            GameObject planets = Root("PlanetManager", typeof(NetworkObject), typeof(PlanetManager));
            // Hub planets and other planets share the one Prefabs/Planet asset.
            planets.GetComponent<PlanetManager>()
                .Set("hubPlanetPrefab", Prefab<NetworkPlanet>("Prefabs/Planet"))
                .Set("planetPrefab", Prefab<NetworkPlanet>("Prefabs/Planet"));
            GameObject deliveries = Root("StructureDeliveryManager", typeof(NetworkObject), typeof(StructureDeliveryManager));
            deliveries.GetComponent<StructureDeliveryManager>().Set("hologramMaterial", new Material { name = "Hologram" });
            GameObject weapons = Root("WeaponManager", typeof(NetworkObject), typeof(WeaponManager));
            BuildResourceBar();
            GameObject camera = BuildCamera();
            GameObject sun = BuildSun();
            GameObject hud = BuildHud();
            GameObject menus = BuildMenus();
            // LayOutMenus runs while the menus are still inactive, before any menu wakes.
            LayOutMenus(menus);

            // Roots wake in this order, so the planet manager comes before the player manager.
            foreach (GameObject root in new[] { console, events, interaction, planets, players, deliveries, weapons, camera, sun, hud, menus })
            {
                root.SetActive(true);
            }
        }

        /// <summary>
        /// Reading Task.Result blocks until the load finishes; a null asset gives null through ?.
        /// instead of an exception.
        /// </summary>
        private static T Prefab<T>(string address) where T : Component =>
            Addressables.LoadAssetAsync<GameObject>(address).Task.Result?.GetComponent<T>();

        /// <summary>The menu stack with the main, host, join and settings menus, each with its serialized references.</summary>
        private static GameObject BuildMenus()
        {
            // Every menu is created under this inactive root, so none wakes before its fields are
            // set.
            GameObject menus = Root("Menus", typeof(RectTransform), typeof(Canvas), typeof(MenuStack));

            // The host, join and settings menus are built first because the main menu's Set calls
            // take them as values.
            Transform host = Child(menus.transform, "HostMenu").transform;
            var hostMenu = host.gameObject.AddComponent<HostMenuUI>()
                .Set("usernameInputField", Input(host, "UsernameInput", "Enter Username"))
                .Set("startHostButton", Button(host, "StartHostButton", "Start Host"))
                .Set("backButton", Button(host, "BackButton", "Back"));

            Transform join = Child(menus.transform, "JoinMenu").transform;
            var joinMenu = join.gameObject.AddComponent<JoinMenuUI>()
                .Set("usernameInputField", Input(join, "UsernameInput", "Enter Username"))
                .Set("ipInputField", Input(join, "IpInput", ""))
                .Set("portInputField", Input(join, "PortInput", ""))
                .Set("joinGameButton", Button(join, "JoinGameButton", "Join Game"))
                .Set("backButton", Button(join, "BackButton", "Back"));

            Transform settings = Child(menus.transform, "SettingsMenu").transform;
            var settingsMenu = settings.gameObject.AddComponent<SettingsMenuUI>()
                .Set("fullscreenToggle", Child(settings, "FullscreenToggle", typeof(Toggle)).GetComponent<Toggle>())
                .Set("resolutionDropdown", Child(settings, "ResolutionDropdown", typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>())
                .Set("qualityDropdown", Child(settings, "QualityDropdown", typeof(TMP_Dropdown)).GetComponent<TMP_Dropdown>())
                .Set("backButton", Button(settings, "BackButton", "Back"));

            // Main is the last child, so the canvas draws it over the other menus.
            Transform main = Child(menus.transform, "MainMenu").transform;
            main.gameObject.AddComponent<MainMenuUI>()
                .Set("hostButton", Button(main, "HostButton", "Host"))
                .Set("joinButton", Button(main, "JoinButton", "Join"))
                .Set("settingsButton", Button(main, "SettingsButton", "Settings"))
                .Set("creditsButton", Button(main, "CreditsButton", "Credits"))
                .Set("quitButton", Button(main, "QuitButton", "Quit"))
                .Set("hostMenuUI", hostMenu)
                .Set("joinMenuUI", joinMenu)
                .Set("settingsMenuUI", settingsMenu);
            return menus;
        }
    }
}
