// Stand-in for Unity's UnityEngine.SceneManagement: not the engine, a plain replacement that lets
// the game's scripts run. Scenes are built by code that the Player registers.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public static class SceneManager
{
    internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();

    // Stand-in only: the name of the last scene loaded.
    public static string ActiveScene { get; internal set; }

    // Stand-in only: the code that builds a scene's objects, as Unity's scene file would.
    public static void Register(string sceneName, Action builder) => builders[sceneName] = builder;

    public static AsyncOperation LoadSceneAsync(string sceneName)
    {
        if (!builders.ContainsKey(sceneName))
        {
            throw new ArgumentException("Unknown scene: " + sceneName);
        }
        Engine.pendingScene = sceneName;
        return new AsyncOperation();
    }
}
