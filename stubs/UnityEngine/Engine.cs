// Stand-in for the Unity engine's small services: simulated time, input, screen, maths, the log,
// the application, PlayerPrefs (kept in a file), script attributes and a plain renderer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get { return Host.deltaTime; } }
        public static float unscaledDeltaTime { get { return Host.deltaTime; } }
        public static float time { get { return Host.frame * Host.deltaTime; } }
        /// <summary>
        /// Simulated the same way as time, as frame count times deltaTime, so it never follows the
        /// wall clock, unlike Unity's real time since startup.
        /// </summary>
        public static float realtimeSinceStartup { get { return Host.frame * Host.deltaTime; } }
    }

    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        public static Vector3 acceleration;

        public static bool GetKeyDown(KeyCode key)
        {
            return keys.Contains(key);
        }
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
        public static float dpi = 320f;
    }

    public static class Random
    {
        static System.Random _random = new System.Random();

        public static int Range(int min, int max)
        {
            return _random.Next(min, max);
        }
    }

    public static class Mathf
    {
        public static float Clamp01(float value)
        {
            return value < 0f ? 0f : value > 1f ? 1f : value;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public override string ToString()
        {
            return "(" + x + ", " + y + ")";
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            var d = a - b;
            return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
            Host.log.Add("" + message);
        }

        public static void LogWarning(object message)
        {
            Log("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Log("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Log("Exception: " + exception);
        }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android }

    public static class Application
    {
        /// <summary>
        /// Fixed to Android unless the host sets it; Unity reports the platform actually running.
        /// </summary>
        public static RuntimePlatform platform = RuntimePlatform.Android;
        public static string version = "1.0";
        public static string identifier = "com.example.game";
        public static string streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "unity3d");

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL " + url);
        }

        public static void Quit()
        {
            // Only logs here; Unity closes the player, and the editor ignores the call.
            Debug.Log("Application.Quit");
        }

        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return Host.scenes.Contains(levelName) || AssetBundle.loaded.Any(b => b.scenes.Contains(levelName));
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> _values;

        static string file { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> values
        {
            get
            {
                if (_values == null)
                {
                    _values = new Dictionary<string, string>();
                    if (File.Exists(file))
                    {
                        foreach (var line in File.ReadAllLines(file))
                        {
                            var kv = line.Split('\t');
                            _values[kv[0]] = kv[1];
                        }
                    }
                }
                return _values;
            }
        }

        internal static void Reset()
        {
            _values = null;
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            int v;
            return values.ContainsKey(key) && int.TryParse(values[key], out v) ? v : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = "" + value;
            Directory.CreateDirectory(Application.persistentDataPath);
            // Each SetInt rewrites the whole file at once; Unity keeps changes in memory until
            // PlayerPrefs.Save is called or the application quits.
            File.WriteAllLines(file, values.Select(kv => kv.Key + "\t" + kv.Value));
        }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeLoadType loadType;

        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
            this.loadType = loadType;
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public class ExecuteInEditMode : Attribute
    {
    }

    public class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName)
        {
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Always returns a new shader, even for an unknown name; Unity returns null when no
            // shader of that name exists.
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        Dictionary<string, object> _properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            name = shader.name;
        }

        public void SetFloat(string name, float value)
        {
            _properties[name] = value;
        }

        public void SetVector(string name, Vector2 value)
        {
            _properties[name] = value;
        }

        public override string ToString()
        {
            return name + string.Concat(_properties.Select(p => " " + p.Key + "=" + p.Value));
        }
    }

    public class RenderTexture : Object
    {
        public RenderTexture(int width, int height, int depth)
        {
        }
    }

    /// <summary>The renderer is not rebuilt: a blit is logged with its material.</summary>
    public static class Graphics
    {
        public static void Blit(RenderTexture source, RenderTexture dest, Material mat)
        {
            Debug.Log("Graphics.Blit " + mat);
        }
    }
}
