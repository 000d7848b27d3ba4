// Stand-in for the Unity engine's scene manager and asset bundles. Scenes are not files: the host
// declares those in the build and builds their objects in sceneLoaded. An asset bundle is a text
// file naming the scenes it holds, one per line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;

        internal static void Reset()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
        }

        internal static void RaiseLoaded(string name)
        {
            if (sceneLoaded != null) sceneLoaded(new Scene { name = name }, LoadSceneMode.Single);
        }

        internal static void RaiseUnloaded(string name)
        {
            if (sceneUnloaded != null) sceneUnloaded(new Scene { name = name });
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = Host.activeScene };
        }

        public static void LoadScene(string sceneName)
        {
            LoadSceneAsync(sceneName);
        }

        /// <summary>The scene switches at the start of the next frame.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Application.CanStreamedLevelBeLoaded(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            Host.pendingScene = sceneName;
            var op = new AsyncOperation();
            Host.pendingLoads.Add(op);
            return op;
        }
    }
}

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal static List<AssetBundle> loaded = new List<AssetBundle>();
        internal string[] scenes;
        string _text;

        /// <summary>Null, with an error, when a bundle with the same content is loaded.</summary>
        internal static AssetBundle Load(string text)
        {
            if (loaded.Any(b => b._text == text))
            {
                Debug.LogError("The AssetBundle can't be loaded because another AssetBundle with the same files is already loaded.");
                return null;
            }
            var bundle = new AssetBundle { _text = text };
            bundle.scenes = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
            loaded.Add(bundle);
            return bundle;
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            var request = new AssetBundleCreateRequest();
            if (File.Exists(path)) request.assetBundle = Load(File.ReadAllText(path));
            request.isDone = true;
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded.Remove(this);
        }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        public AssetBundle assetBundle { get; internal set; }
    }

    /// <summary>Downloaded bundles kept under their URL and version, in memory.</summary>
    public static class Caching
    {
        internal static Dictionary<string, byte[]> bundles = new Dictionary<string, byte[]>();

        public static bool IsVersionCached(string url, int version)
        {
            return bundles.ContainsKey(url + "#" + version);
        }

        public static bool ClearCache()
        {
            bundles.Clear();
            return true;
        }
    }
}
