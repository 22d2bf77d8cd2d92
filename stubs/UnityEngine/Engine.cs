// Stand-in for the Unity engine (stubs/UnityEngine): Time, Application (an Android device build),
// Screen, Debug, Input (set by the host), PlayerPrefs (a file under persistentDataPath),
// Resources (text from src/Resources, blank placeholders for art), Random and SystemInfo.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        public const float frameTime = 1f / 60f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        /// <summary>
        /// The frame time is fixed at 1/60 s, so deltaTime is 1/60 times timeScale and time moves
        /// only when the host calls advance; Unity measures each real frame.
        /// </summary>
        public static float deltaTime { get { return frameTime * timeScale; } }
        public static float unscaledDeltaTime { get { return frameTime; } }
        public static float timeScale { get; set; } = 1;
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static int frameCount { get; private set; }

        internal static void advance()
        {
            frameCount++;
            time += deltaTime;
            unscaledTime += frameTime;
        }

        internal static void reset() { time = 0; unscaledTime = 0; frameCount = 0; timeScale = 1; }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, IPhonePlayer, Android, LinuxPlayer, WebGLPlayer }

    public static class Application
    {
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        /// <summary>
        /// Always reports an Android player that is not the editor; Unity reports the platform it
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static string version = "1.0.0";
        public static readonly List<string> openedUrls = new List<string>();

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("GAME_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "game-persistent-data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        /// <summary>
        /// Only logs, and the program keeps running; Unity closes the player.
        /// </summary>
        public static void Quit() { Debug.Log("[Application] Quit"); }
        /// <summary>
        /// Records and logs the address without opening anything; Unity hands it to the browser or
        /// the matching app.
        /// </summary>
        public static void OpenURL(string url) { openedUrls.Add(url); Debug.Log("[Application] OpenURL " + url); }

        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback callback)
        {
            callback(SystemInfo.deviceUniqueIdentifier, false, "");
            return true;
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier { get { return "standin-device-" + Environment.MachineName.ToLowerInvariant(); } }
    }

    public static class Screen
    {
        /// <summary>
        /// Settable fields fixed at a 1080 by 1920 portrait screen; in Unity these are read-only
        /// and report the real screen.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
    }


    public static class Debug
    {
        /// <summary>Everything logged, for a host that prints the log or a test that reads it.</summary>
        public static readonly List<string> messages = new List<string>();
        public static bool echo = true;

        static void write(string kind, object message)
        {
            string line = kind + (message == null ? "Null" : message.ToString());
            messages.Add(line);
            if (echo) Console.WriteLine(line);
        }

        public static void Log(object message) { write("", message); }
        public static void LogWarning(object message) { write("Warning: ", message); }
        public static void LogError(object message) { write("Error: ", message); }
        public static void LogException(Exception e) { write("Exception: ", e); }
    }

    public enum KeyCode { None, Escape = 27, Space = 32, Return = 13, Mouse0 = 323 }

    /// <summary>Input the host sets: a key or tap is seen for one frame, a held button until released.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        static readonly HashSet<int> held = new HashSet<int>();
        public static Vector3 mousePosition;

        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        public static bool anyKeyDown { get { return down.Count > 0; } }
        public static bool GetMouseButton(int button) { return held.Contains(button); }
        public static bool GetMouseButtonDown(int button) { return down.Contains(KeyCode.Mouse0 + button); }

        /// <summary>Stand-in only: the key is down during the next frame.</summary>
        public static void PressKey(KeyCode key) { down.Add(key); }
        /// <summary>Stand-in only: holds or releases a mouse button (a touch).</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            if (pressed && held.Add(button)) down.Add(KeyCode.Mouse0 + button);
            if (!pressed) held.Remove(button);
        }

        internal static void endFrame() { down.Clear(); }
        internal static void reset() { down.Clear(); held.Clear(); mousePosition = Vector3.zero; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static bool dirty;

        static string file { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

        static Dictionary<string, object> prefs
        {
            get
            {
                if (values == null)
                {
                    values = new Dictionary<string, object>();
                    if (File.Exists(file))
                        values = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) ?? values;
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => flush();
                }
                return values;
            }
        }

        static void set(string key, object value) { prefs[key] = value; dirty = true; }

        public static void SetInt(string key, int value) { set(key, value); }
        public static void SetFloat(string key, float value) { set(key, value); }
        public static void SetString(string key, string value) { set(key, value); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            object v;
            return prefs.TryGetValue(key, out v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0)
        {
            object v;
            return prefs.TryGetValue(key, out v) && (v is double || v is float) ? Convert.ToSingle(v) : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return prefs.TryGetValue(key, out v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key) { return prefs.ContainsKey(key); }
        public static void DeleteKey(string key) { if (prefs.Remove(key)) dirty = true; }
        public static void Save() { dirty = true; flush(); }

        internal static void flush()
        {
            if (!dirty || values == null) return;
            dirty = false;
            File.WriteAllText(file, JsonConvert.SerializeObject(values));
        }

        /// <summary>Empties the prefs and their file (StandIn.Reset).</summary>
        internal static void reset()
        {
            values = new Dictionary<string, object>();
            dirty = false;
            if (File.Exists(file)) File.Delete(file);
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public byte[] bytes { get; private set; }
        public TextAsset(string text) { this.text = text; bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { this.bytes = bytes; text = System.Text.Encoding.UTF8.GetString(bytes); }
    }

    public static class Resources
    {
        /// <summary>The folder that holds the game's Resources (copied beside the build).</summary>
        public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type type)
        {
            string name = Path.GetFileName(path);
            Func<Object> make;
            Object registered = StandIn.resources.TryGetValue(path, out make) ? make() : null;
            if (type.IsInstanceOfType(registered)) return registered;
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string dir = Path.Combine(root, Path.GetDirectoryName(path) ?? "");
                string found = Directory.Exists(dir)
                    ? Directory.GetFiles(dir, name + ".*").FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name)
                    : null;
                if (found != null) return new TextAsset(File.ReadAllBytes(found)) { name = name };
                if (type == typeof(TextAsset)) return null;
            }
            // The art is missing: sprites, textures, clips and prefabs are blank placeholders.
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
            // For any name, the art types give a blank placeholder and GameObject gives a StandIn
            // prefab, so these loads do not return null for a missing asset, as Unity's would.
            if (type == typeof(Texture2D) || type == typeof(Texture)) return new Texture2D(4, 4) { name = name };
            if (type == typeof(AudioClip)) return new AudioClip { name = name };
            if (type == typeof(GameObject) || type == typeof(Object)) return StandIn.Prefab(name, g => { });
            return null;
        }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 1, so each run gives the same numbers until InitState is called; Unity seeds
        /// itself differently at each start.
        /// </summary>
        static System.Random random = new System.Random(1);
        public static void InitState(int seed) { random = new System.Random(seed); }
        public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
        /// <summary>
        /// NextDouble stays below 1, so this never returns max and value never returns 1; Unity
        /// includes both ends.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
        public static float value { get { return (float)random.NextDouble(); } }
    }
}
