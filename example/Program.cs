// The start: does the host's part. Declares the scenes Init and MainMenu, builds Init with a CxApi
// and an InitData, steps frames until MainMenu is the active scene; the engine prints the log.
// Usage: dotnet run --project example [online settings URL]
using System;
using CoreX;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static int Main(string[] args)
    {
        Host.scenes.Add("Init");
        Host.scenes.Add("MainMenu");
        SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (scene.name != "Init") return;
            var go = new GameObject("CxApi");
            go.SetActive(false);
            var api = go.AddComponent<CxApi>();
            api.buildProfile.name = "default";
            api.buildProfile.onlineSettings = args.Length > 0;
            api.buildProfile.onlineSettingsURL = args.Length > 0 ? args[0] : null;
            go.SetActive(true);
            new GameObject("InitData").AddComponent<InitData>();
        };
        Host.Start("Init");
        bool reached = Host.StepUntil(() => SceneManager.GetActiveScene().name == "MainMenu");
        Console.WriteLine(reached ? "MainMenu reached" : "MainMenu not reached");
        return reached ? 0 : 1;
    }
}
