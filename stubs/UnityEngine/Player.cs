// Stand-in for Unity's application-level services: Time, Debug, Application, Screen, Display,
// SystemInfo, Input, PlayerPrefs, JsonUtility, Resources, WWW and SceneManager. The host sets the
// paths, the screen and the input; everything else works from the scripts' calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static int frameCount { get; private set; }
        public static double timeAsDouble { get; private set; }
        public static float time => (float)timeAsDouble;
        public static float deltaTime => Engine.FrameTime;
        internal static void Advance() { if (frameCount++ > 0) timeAsDouble += Engine.FrameTime; }
        internal static void Reset() { frameCount = 0; timeAsDouble = 0; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Console.WriteLine("[Error] " + message);
        public static void LogException(Exception e) => Console.WriteLine("[Exception] " + e);
    }

    public static class Application
    {
        public static string dataPath { get; set; } = Directory.GetCurrentDirectory();
        public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-persistent");
        public static string temporaryCachePath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-cache");
        public static string version { get; set; } = "1.0";
        /// <summary>
        /// Always false in this stub, whereas Unity gives true while running inside the Editor.
        /// </summary>
        public static bool isEditor => false;
        public static void Quit() => Engine.RequestQuit();
        /// <summary>
        /// Only logs the address; Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("OpenURL: " + url + " (no browser here)");
    }

    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static void SetResolution(int w, int h, bool fullscreen) { width = w; height = h; }
    }

    public class Display
    {
        public static Display[] displays { get; set; } = { new Display() };
        public bool active { get; private set; }
        public int systemWidth { get; set; } = 1920;
        public int systemHeight { get; set; } = 1080;
        public void Activate() => active = true;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get
            {
                foreach (var f in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                    if (File.Exists(f)) return File.ReadAllText(f).Trim();
                return Environment.MachineName;
            }
        }
        public static string graphicsDeviceName => "Stand-in renderer (no GPU)";
    }

    public enum KeyCode { None, LeftShift, RightShift, UpArrow, DownArrow, LeftArrow, RightArrow, Keypad4, Keypad6, Return, Escape, Space }

    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly bool[] buttons = new bool[3], previous = new bool[3];
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        public static Vector3 mousePosition { get; set; }

        public static bool GetKey(KeyCode k) => keys.Contains(k);
        public static bool GetMouseButton(int b) => buttons[b];
        public static bool GetMouseButtonDown(int b) => buttons[b] && !previous[b];
        public static bool GetMouseButtonUp(int b) => !buttons[b] && previous[b];
        public static float GetAxis(string name) => axes.TryGetValue(name, out var v) ? v : 0f;

        // Set by the host before a frame.
        public static void SetKey(KeyCode k, bool down) { if (down) keys.Add(k); else keys.Remove(k); }
        public static void SetMouseButton(int b, bool down) => buttons[b] = down;
        /// <summary>Horizontal and Vertical stay until changed; the mouse axes last one frame.</summary>
        public static void SetAxis(string name, float value) => axes[name] = value;

        internal static void EndFrame()
        {
            Array.Copy(buttons, previous, 3);
            foreach (var a in new[] { "Mouse X", "Mouse Y", "Mouse ScrollWheel" }) axes.Remove(a);
        }
        internal static void Reset()
        {
            keys.Clear(); axes.Clear(); mousePosition = Vector3.zero;
            Array.Clear(buttons, 0, 3); Array.Clear(previous, 0, 3);
        }
    }

    /// <summary>Kept in a JSON file under persistentDataPath, written at every change.</summary>
    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> Read() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
        static void Write(Action<Dictionary<string, object>> change)
        {
            var d = Read();
            change(d);
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(d));
        }
        static object Get(string key) => Read().TryGetValue(key, out var v) ? v : null;

        public static bool HasKey(string key) => Read().ContainsKey(key);
        public static void DeleteKey(string key) => Write(d => d.Remove(key));
        public static int GetInt(string key, int defaultValue = 0) => Get(key) is long l ? (int)l : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Get(key) is double v ? (float)v : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Get(key) as string ?? defaultValue;
        public static void SetInt(string key, int value) => Write(d => d[key] = (long)value);
        public static void SetFloat(string key, float value) => Write(d => d[key] = (double)value);
        public static void SetString(string key, string value) => Write(d => d[key] = value);
        /// <summary>
        /// Empty because every Set call already writes the file; in Unity, Save is what flushes
        /// pending changes to disk.
        /// </summary>
        public static void Save() { }
    }

    /// <summary>Public and [SerializeField] fields only, as Unity's serializer sees them.</summary>
    public static class JsonUtility
    {
        sealed class FieldsOnly : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t) =>
                t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(Serializer.Serialized).Cast<MemberInfo>().ToList();
            protected override JsonProperty CreateProperty(MemberInfo m, MemberSerialization s)
            {
                var p = base.CreateProperty(m, s);
                p.Readable = p.Writable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldsOnly(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            FloatFormatHandling = FloatFormatHandling.DefaultValue,
        };

        public static string ToJson(object obj, bool prettyPrint = false) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);

        public static T FromJson<T>(string json)
        {
            try
            {
                if (typeof(T).IsValueType) return JsonConvert.DeserializeObject<T>(json, settings);
                var obj = (T)Activator.CreateInstance(typeof(T), true);
                JsonConvert.PopulateObject(json, obj, settings);
                Serializer.ApplyDefaults(obj);
                return obj;
            }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        /// <summary>The host registers the project's resources here.</summary>
        public static void Add(string path, Object asset) => assets[path] = asset;
        public static Object Load(string path) => assets.TryGetValue(path, out var o) ? o : null;
        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    /// <summary>Reads a file: URL at once; done in the next frame.</summary>
    public class WWW
    {
        /// <summary>
        /// Always true, since the constructor finishes the read before returning, unlike Unity's
        /// WWW, which completes later.
        /// </summary>
        public bool isDone => true;
        public Texture2D texture { get; }
        public WWW(string url)
        {
            var tex = new Texture2D(2, 2);
            // Only local file URLs work here, through their LocalPath; Unity's WWW also downloads
            // http and https URLs.
            tex.LoadImage(File.ReadAllBytes(new Uri(url).LocalPath));
            texture = tex;
        }
        public void Dispose() { }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string name) => Engine.RequestScene(name);
    }
}

// The scripts import these namespaces and call nothing in them.
namespace UnityEngine.Windows { public static class NamespacePlaceholder { } }
namespace UnityEngine.Networking { public static class NamespacePlaceholder { } }
