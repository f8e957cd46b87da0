using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZenleVia.PlanetFactory.Player
{
    /// <summary>
    /// The start: does the engine's part. Builds the scenes in code, runs the frame loop at 60 frames a
    /// second and drives the devices and the UI from the commands read on standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var lines = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Add(line);
                }
                lines.CompleteAdding();
            }) { IsBackground = true };
            reader.Start();

            Scenes.Register();
            var commands = new Commands();
            EngineLoop.BeforeFrame += () =>
            {
                while (commands.Ready && lines.TryTake(out string line))
                {
                    commands.Run(line);
                }
                // Input has ended and every command has run: the player quits as if told to.
                if (commands.Ready && lines.IsCompleted)
                {
                    Application.Quit();
                }
            };
            EngineLoop.Post(() => SceneManager.LoadScene((int)SceneIndexes.Bootstrapper));
            EngineLoop.Run(() => true);
            EngineLoop.Reset();
            return 0;
        }
    }
}
