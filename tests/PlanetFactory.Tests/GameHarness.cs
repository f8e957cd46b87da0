using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using ZenleVia.PlanetFactory.Player;

namespace ZenleVia.PlanetFactory.Tests
{
    /// <summary>
    /// Starts the game through the player's own scenes on a hand-stepped frame loop.
    /// </summary>
    public static class GameHarness
    {
        public const float Frame = 1f / 60f;

        /// <summary>Fresh engine state and data folder (kept with <paramref name="keepData"/>, as at a player's next start), then scene 0, stepped until scene 2 is loaded.</summary>
        public static void Boot(bool keepData = false)
        {
            EngineLoop.Reset();
            if (!keepData) Environment.SetEnvironmentVariable("PLANETFACTORY_DATA", Path.Combine(Path.GetTempPath(), "planetfactory-tests", Guid.NewGuid().ToString("N")));
            Scenes.Register();
            SceneManager.LoadScene(0);
            StepUntil(() => SceneManager.GetActiveScene().buildIndex == 2, 10f);
        }

        /// <summary>Runs standard-input commands as the player does: the next one waits until a held key or a wait is over.</summary>
        public static void Run(params string[] lines)
        {
            var commands = new Commands();
            foreach (string line in lines)
            {
                commands.Run(line);
                do EngineLoop.Step(Frame); while (!commands.Ready);
            }
        }

        /// <summary>The `mouse` command that points at a world position.</summary>
        public static string Aim(Vector3 world)
        {
            Vector3 p = Camera.main.WorldToScreenPoint(world);
            return $"mouse {p.x:0.###} {p.y:0.###}";
        }

        /// <summary>Boots, then hosts from the menus as the given user, and lets the planets generate from the given random seed.</summary>
        public static void Host(string username, int seed = 1)
        {
            Boot();
            UnityEngine.Random.InitState(seed);
            // Port 0: the transport picks a free loopback port, so a game running on 7777 does not get in the way.
            NetworkManager.Singleton.GetComponent<UnityTransport>().ConnectionData.Port = 0;
            Run("click Host", $"type UsernameInput {username}", "click Start Host");
            Step(1f);
        }

        /// <summary>Joins the running host over loopback as the Join menu does, from a second NetworkManager object, and waits until the host has the player.</summary>
        public static NetworkManager Join(string username)
        {
            var transport = NetworkManager.Singleton.GetComponent<UnityTransport>();
            var joiner = new GameObject("Joiner", typeof(NetworkManager), typeof(UnityTransport), typeof(ClientConnectionHandler));
            UserCredentials.Username = username;
            joiner.GetComponent<ClientConnectionHandler>().StartClient(transport.ConnectionData.Address, transport.ConnectionData.Port);
            var manager = joiner.GetComponent<NetworkManager>();
            Await(() => manager.IsConnectedClient && PlayerManager.Instance.GetPlayerInfoByName(username) != null);
            return manager;
        }

        /// <summary>Steps frames, giving the transport's socket threads real time, until done (at most 10 s).</summary>
        public static void Await(Func<bool> done)
        {
            var clock = Stopwatch.StartNew();
            while (!done() && clock.Elapsed.TotalSeconds < 10)
            {
                EngineLoop.Step(Frame);
                Thread.Sleep(2);
            }
            Assert.True(done(), "Not reached within 10 s.");
        }

        public static void Step(float seconds)
        {
            for (float t = 0; t < seconds; t += Frame) EngineLoop.Step(Frame);
        }

        public static void StepUntil(Func<bool> done, float maxSeconds)
        {
            for (float t = 0; t < maxSeconds && !done(); t += Frame) EngineLoop.Step(Frame);
            if (!done()) throw new TimeoutException($"Not reached within {maxSeconds} s of game time.");
        }

        /// <summary>Runs the action and returns what it wrote to standard output.</summary>
        public static string Output(System.Action action)
        {
            TextWriter original = Console.Out;
            var writer = new StringWriter();
            Console.SetOut(writer);
            try { action(); }
            finally { Console.SetOut(original); }
            return writer.ToString();
        }
    }
}
