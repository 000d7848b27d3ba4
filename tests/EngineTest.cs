/*
 * Gives each test a fresh simulated engine and game. The constructor resets the host and puts
 * every writable static field of the game and ad assemblies back to its startup value. It then
 * points the data paths at a new temporary folder and starts a local HTTP server on a free port.
 * Tests fill files before the code under test fetches, then read requests to see which paths were
 * asked for. The helpers below build scene objects, start CxApi, and count log lines and event
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using CoreX;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's part for a test: a fresh engine and game (statics as at a new start), the scenes
/// Init, MainMenu and Game in the build, and an HTTP server on 127.0.0.1 serving files.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected Dictionary<string, string> files = new Dictionary<string, string>();
    protected List<string> requests = new List<string>();
    protected string url;
    HttpListener _listener = new HttpListener();
    /// <summary>
    /// Startup values of static fields, captured once per process, so every later test restores the
    /// same snapshot.
    /// </summary>
    static Dictionary<FieldInfo, object> _initial;

    protected EngineTest()
    {
        Host.Reset();
        if (_initial == null)
        {
            _initial = new Dictionary<FieldInfo, object>();
            foreach (var a in new[] { typeof(CxApi).Assembly, typeof(GoogleMobileAds.Api.MobileAds).Assembly })
            {
                foreach (var t in a.GetTypes().Where(t => !t.ContainsGenericParameters))
                {
                    // Running the class constructor first makes the recorded values the ones its
                    // static initializers set, not type defaults.
                    RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                    foreach (var f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!f.IsLiteral && !f.IsInitOnly) _initial[f] = f.GetValue(null);
                    }
                }
            }
        }
        foreach (var kv in _initial)
        {
            var v = kv.Value;
            // Reference values other than strings and delegates are replaced by a new object of
            // the same runtime type, so a list one test filled starts empty in the next. Null,
            // strings, delegates and value types are written back as recorded. Such types need a
            // public parameterless constructor for Activator.CreateInstance.
            bool fresh = v != null && !(v is string) && !(v is Delegate) && !v.GetType().IsValueType;
            kv.Key.SetValue(null, fresh ? Activator.CreateInstance(v.GetType()) : v);
        }
        Application.persistentDataPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        // Both paths name the same new folder, so files a test writes to streamingAssetsPath sit
        // beside the persisted data.
        Application.streamingAssetsPath = Directory.CreateDirectory(Application.persistentDataPath).FullName;
        Host.scenes.AddRange(new[] { "Init", "MainMenu", "Game" });
        // Binding to port 0 lets the system pick a free port; the listener is stopped again so the
        // HttpListener can take that port.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        url = "http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/";
        port.Stop();
        _listener.Prefixes.Add(url);
        _listener.Start();
        Task.Run(Serve);
    }

    async Task Serve()
    {
        while (_listener.IsListening)
        {
            var ctx = await _listener.GetContextAsync();
            // AbsolutePath drops the query, so settings.xml?r=123 is recorded and looked up as
            // settings.xml.
            var path = ctx.Request.Url.AbsolutePath.TrimStart('/');
            lock (requests) requests.Add(path);
            string body;
            // An unknown path gets 404 with an empty body.
            ctx.Response.StatusCode = files.TryGetValue(path, out body) ? 200 : 404;
            var bytes = Encoding.UTF8.GetBytes(body ?? "");
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }
    }

    public void Dispose()
    {
        // Closing the listener ends Serve's IsListening loop; the temporary folder is not removed.
        _listener.Close();
    }

    /// <summary>Serves the online settings with these variables and version entries.</summary>
    protected void Settings(string variables, string versions = "")
    {
        // Each space-separated name=value pair becomes one variable element; a pair without '='
        // throws. For example, "a=1 b=x" gives two elements, and an empty string gives none.
        // Versions are inserted as raw XML.
        var vars = string.Concat(variables.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(v =>
            "<variable name=\"" + v.Split('=')[0] + "\" value=\"" + v.Split('=')[1] + "\"/>"));
        files["settings.xml"] = "<settings><variables>" + vars + "</variables><versions>" + versions + "</versions></settings>";
    }

    /// <summary>Starts the scene with a CxApi reading the served settings, as Init does.</summary>
    protected CxApi StartCx(string scene = "Game", Action<BuildProfile> profile = null)
    {
        CxApi api = null;
        // The handler makes the CxApi on the first scene load only and stays subscribed; later
        // loads return at once.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (s, m) =>
        {
            if (api != null) return;
            api = Make<CxApi>("CxApi", null, c =>
            {
                c.buildProfile.name = "vr";
                // Online settings are on only when the test serves settings.xml. The profile
                // callback runs last, so it can override any of these values.
                c.buildProfile.onlineSettings = files.ContainsKey("settings.xml");
                c.buildProfile.onlineSettingsURL = url + "settings.xml?r=@@rnd@@";
                c.buildProfile.assetBundleServerURL = url;
                if (profile != null) profile(c.buildProfile);
            });
        };
        Host.Start(scene);
        // Three steps let the scene load and CxApi start; api is still null if no scene has loaded
        // by then.
        Host.Step(3);
        return api;
    }

    /// <summary>Makes a scene object: the component's fields are set before it wakes.</summary>
    protected static T Make<T>(string name, Transform parent = null, Action<T> setup = null, bool active = true) where T : Component, new()
    {
        var go = new GameObject(name);
        // The object is inactive while the component is added and set up, so Awake and OnEnable
        // see the setup values. With active false, they wait until the test activates the object.
        go.SetActive(false);
        if (parent) go.transform.SetParent(parent);
        var c = go.AddComponent<T>();
        if (setup != null) setup(c);
        go.SetActive(active);
        return c;
    }

    protected static int Logged(string text)
    {
        // Matches the text anywhere in a line, so one log line can count for several queries.
        return Host.log.Count(l => l.Contains(text));
    }

    protected static Func<int> Count(UnityEvent e)
    {
        int n = 0;
        // Only calls after this point are counted; the returned function reads the live count.
        e.AddListener(() => n++);
        return () => n;
    }
}
