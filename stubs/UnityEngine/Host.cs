// The host's side of the Unity engine stand-in: what the player loop does. The example and the
// tests declare the scenes, start the first one and step frames; each frame advances the
// simulated time by deltaTime, finishes the network work in flight, switches a requested scene,
// runs Start, Update and the coroutines, and renders the cameras through their image effects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        public static float deltaTime = 0.02f;
        public static List<string> scenes = new List<string>();
        public static List<string> log = new List<string>();

        internal static int frame;
        internal static string activeScene = string.Empty;
        internal static string pendingScene;
        internal static List<AsyncOperation> pendingLoads = new List<AsyncOperation>();
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<KeyValuePair<Task, Action>> network = new List<KeyValuePair<Task, Action>>();
        static HttpClient _http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        static Dictionary<string, MethodInfo> _methods = new Dictionary<string, MethodInfo>();

        /// <summary>Forgets every object, scene, setting and value held in memory.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToArray()) Object.Destroy(go);
            frame = 0;
            activeScene = string.Empty;
            pendingScene = null;
            scenes.Clear();
            log.Clear();
            coroutines.Clear();
            network.Clear();
            pendingLoads.Clear();
            SceneManager.Reset();
            AssetBundle.loaded.Clear();
            Caching.ClearCache();
            PlayerPrefs.Reset();
            Input.keys.Clear();
            Input.acceleration = Vector3.zero;
            XR.XRSettings.enabled = false;
            XR.XRSettings.loadedDeviceName = string.Empty;
            XR.XRDevice.model = string.Empty;
        }

        /// <summary>Runs the game's BeforeSceneLoad methods, then loads the first scene.</summary>
        public static void Start(string firstScene)
        {
            foreach (var type in Assembly.Load("Assembly-CSharp").GetTypes())
            {
                foreach (var m in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    var a = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                    // Only BeforeSceneLoad methods are called; methods marked AfterSceneLoad never
                    // run here, while Unity calls them once the first scene has loaded.
                    if (a != null && a.loadType == RuntimeInitializeLoadType.BeforeSceneLoad) m.Invoke(null, null);
                }
            }
            pendingScene = firstScene;
            SwitchScene();
        }

        public static void Press(KeyCode key)
        {
            Input.keys.Add(key);
        }

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++) Frame();
        }

        /// <summary>Steps frames until the condition holds; false when maxFrames pass first.</summary>
        public static bool StepUntil(Func<bool> condition, int maxFrames = 2000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame();
            }
            return condition();
        }

        static void Frame()
        {
            frame++;
            // The frame blocks until every request in flight has finished, so a download always
            // completes by the next frame; Unity keeps running frames while a request is pending.
            while (network.Count > 0)
            {
                var done = network.ToArray();
                network.Clear();
                foreach (var n in done)
                {
                    n.Key.Wait();
                    n.Value();
                }
            }
            if (pendingScene != null) SwitchScene();
            var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (var b in behaviours)
            {
                if (!b.live || b.started) continue;
                b.started = true;
                var routine = Send(b, "Start") as IEnumerator;
                if (routine != null) b.StartCoroutine(routine);
            }
            foreach (var b in behaviours)
            {
                if (b.live && b.started) Send(b, "Update");
            }
            foreach (var c in coroutines.ToArray())
            {
                if (c.ready) c.Step();
            }
            coroutines.RemoveAll(c => c.done);
            foreach (var cam in Object.FindObjectsOfType<Camera>())
            {
                if (cam.enabled) Render(cam);
            }
            Input.keys.Clear();
        }

        static void Render(Camera cam)
        {
            var effects = cam.gameObject.components.OfType<MonoBehaviour>().Where(b => b.live && Find(b.GetType(), "OnRenderImage", 2) != null).ToArray();
            var source = new RenderTexture(Screen.width, Screen.height, 24);
            for (int i = 0; i < effects.Length; i++)
            {
                var destination = new RenderTexture(Screen.width, Screen.height, 24);
                Send(effects[i], "OnRenderImage", source, destination);
                source = destination;
            }
        }

        static void SwitchScene()
        {
            var old = activeScene;
            foreach (var go in objects.ToArray())
            {
                if (go.transform.parent == null && !go.keep) Object.Destroy(go);
            }
            activeScene = pendingScene;
            pendingScene = null;
            if (old.Length > 0) SceneManager.RaiseUnloaded(old);
            SceneManager.RaiseLoaded(activeScene);
            foreach (var op in pendingLoads) op.isDone = true;
            pendingLoads.Clear();
        }

        internal static MethodInfo Find(Type type, string name, int argc)
        {
            var key = type.FullName + "." + name + argc;
            MethodInfo m;
            if (_methods.TryGetValue(key, out m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == argc);
            }
            return _methods[key] = m;
        }

        /// <summary>Calls a message on a script; like the engine, an exception is logged, not thrown.</summary>
        internal static object Send(object target, string name, params object[] args)
        {
            var m = Find(target.GetType(), name, args.Length);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        /// <summary>Fetches a URL in the background; done runs on the main thread in the next frame.</summary>
        internal static void Fetch(string url, Dictionary<string, string> headers, Action<long, byte[], string> done)
        {
            long status = 0;
            byte[] body = null;
            string error = null;
            var task = Task.Run(() =>
            {
                try
                {
                    var uri = new Uri(url);
                    if (uri.IsFile)
                    {
                        body = File.ReadAllBytes(uri.LocalPath);
                        status = 200;
                        return;
                    }
                    var request = new HttpRequestMessage(HttpMethod.Get, uri);
                    if (headers != null)
                    {
                        foreach (var h in headers) request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    var response = _http.Send(request);
                    status = (long)response.StatusCode;
                    body = response.Content.ReadAsByteArrayAsync().Result;
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            });
            network.Add(new KeyValuePair<Task, Action>(task, () => done(status, body, error)));
        }
    }
}
