// Stand-in for UnityEngine.SceneManagement.SceneManager and Scene (part of the Unity engine, which can't run here).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    /// <summary>A loaded scene (only its build index).</summary>
    public struct Scene
    {
        public int buildIndex { get; internal set; }
    }

    /// <summary>Scenes are built in code: the player registers a builder per build index.</summary>
    public static class SceneManager
    {
        private static readonly Dictionary<int, Action> s_Builders = new Dictionary<int, Action>();
        private static int s_Active;

        /// <summary>Registers the code that builds scene <paramref name="buildIndex"/>.</summary>
        public static void RegisterSceneBuilder(int buildIndex, Action build) => s_Builders[buildIndex] = build;

        /// <summary>Destroys every root not marked DontDestroyOnLoad, then builds the scene (at the end of the frame when called inside EngineLoop.Step).</summary>
        public static void LoadScene(int sceneBuildIndex)
        {
            if (EngineLoop.InStep) EngineLoop.s_PendingScene = sceneBuildIndex;
            else Load(sceneBuildIndex);
        }

        public static Scene GetActiveScene() => new Scene { buildIndex = s_Active };

        internal static void Load(int index)
        {
            foreach (GameObject go in EngineLoop.s_GameObjects.ToArray())
            {
                if (!go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroyOnLoad) EngineLoop.DestroyNow(go);
            }
            EngineLoop.s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Active = index;
            if (s_Builders.TryGetValue(index, out Action build)) build();
            else Debug.LogError($"Scene {index} has no builder.");
        }
    }
}
