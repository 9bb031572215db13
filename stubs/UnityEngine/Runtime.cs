// Stand-in for Unity's runtime services: Time (driven by Engine), Debug (printed to the console), Application,
// Screen, Input, SystemInfo, PlayerPrefs (persisted to a JSON file under persistentDataPath) and the attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        /// <summary>
        /// Counts only the steps given to Advance, so it is unscaled game time. Unity's
        /// realtimeSinceStartup is the wall-clock time since startup and keeps running while no
        /// frame advances.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; private set; }
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = Math.Max(0f, value); }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * s_TimeScale;
            time += deltaTime;
        }
        internal static void ResetClock() { time = unscaledTime = deltaTime = unscaledDeltaTime = 0f; frameCount = 0; s_TimeScale = 1f; }
    }

    public enum LogType { Error, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Every line logged, for the tests; printed to the console unless Quiet.</summary>
        public static readonly List<string> Lines = new List<string>();
        public static bool Quiet;

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            lock (Lines) Lines.Add(text);
            if (!Quiet) Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
    }

    public enum RuntimePlatform { Android = 11 }
    public enum NetworkReachability { ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { ChineseSimplified = 40 }

    public static class Application
    {
        static string s_Persistent, s_Streaming;

        /// <summary>Where PlayerPrefs and downloads live: STANDIN_PERSISTENT_DATA_PATH, or a folder under the temp folder.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_Persistent == null)
                {
                    s_Persistent = Environment.GetEnvironmentVariable("STANDIN_PERSISTENT_DATA_PATH");
                    if (string.IsNullOrEmpty(s_Persistent)) s_Persistent = Path.Combine(Path.GetTempPath(), "standin-persistent");
                }
                Directory.CreateDirectory(s_Persistent);
                return s_Persistent;
            }
        }
        /// <summary>The shipped data: STANDIN_STREAMING_ASSETS, or the nearest StreamingAssets folder above the program.</summary>
        public static string streamingAssetsPath
        {
            get
            {
                if (s_Streaming == null)
                {
                    s_Streaming = Environment.GetEnvironmentVariable("STANDIN_STREAMING_ASSETS");
                    if (string.IsNullOrEmpty(s_Streaming))
                    {
                        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                            if (Directory.Exists(Path.Combine(dir.FullName, "StreamingAssets"))) { s_Streaming = Path.Combine(dir.FullName, "StreamingAssets"); break; }
                        var root = typeof(Application).Assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyMetadataAttribute), false)
                            .Cast<System.Reflection.AssemblyMetadataAttribute>().FirstOrDefault(a => a.Key == "ProjectRoot")?.Value;
                        s_Streaming ??= Path.Combine(root ?? AppContext.BaseDirectory, "StreamingAssets");
                    }
                }
                return s_Streaming;
            }
        }

        /// <summary>Points persistentDataPath (and PlayerPrefs) at another folder; for the start and the tests.</summary>
        public static void SetPersistentDataPath(string path) { s_Persistent = path; PlayerPrefs.Reload(); }

        public static string version { get; set; } = "1.0.0";
        public static string identifier => "com.game.example";
        public static bool isPlaying => true;
        /// <summary>
        /// Fixed at Android in this stub, unlike Unity, which reports the platform the player
        /// actually runs on; systemLanguage below is fixed the same way.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static SystemLanguage systemLanguage => SystemLanguage.ChineseSimplified;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool QuitRequested { get; private set; }

        public static void Quit() => Quit(0);
        /// <summary>
        /// Neither form exits the process, and the exit code is ignored. A quit only sets
        /// QuitRequested and sends OnApplicationQuit, once until ResetQuit, unlike a Unity player,
        /// which shuts down.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (QuitRequested) return;
            QuitRequested = true;
            Lifecycle.Broadcast("OnApplicationQuit", null);
        }

        /// <summary>What the player sends when the app goes to the background and back.</summary>
        public static void SendPause(bool pause) => Lifecycle.Broadcast("OnApplicationPause", new object[] { pause });
        public static void SendFocus(bool focus) { Lifecycle.Broadcast("OnApplicationFocus", new object[] { focus }); }
        internal static void ResetQuit() => QuitRequested = false;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 440f;
        public static int sleepTimeout { get; set; }
    }
    public static class SleepTimeout { public const int NeverSleep = -1; }

    public enum KeyCode { Escape = 27 }

    /// <summary>Input: the tests press keys and buttons for one frame with Press.</summary>
    public static class Input
    {
        static readonly HashSet<string> s_Down = new HashSet<string>();
        static int s_Frame = -1;
        public static bool multiTouchEnabled { get; set; } = true;

        static HashSet<string> Current()
        {
            if (s_Frame != Time.frameCount) { s_Down.Clear(); s_Frame = Time.frameCount; }
            return s_Down;
        }
        /// <summary>Presses a key or button (KeyCode name or button name) during the next frame.</summary>
        public static void Press(string keyOrButton) { s_Frame = Time.frameCount + 1; s_Down.Clear(); s_Down.Add(keyOrButton); }
        public static bool GetKeyDown(KeyCode key) => Current().Contains(key.ToString());
        public static bool GetButtonDown(string name) => Current().Contains(name);
        /// <summary>
        /// Same as GetButtonDown here, so a button counts as held only on the one frame Press gives
        /// it. In Unity, GetButton stays true on every frame the button is held.
        /// </summary>
        public static bool GetButton(string name) => GetButtonDown(name);
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "standin-device-0001";
        public static string deviceModel => "StandIn Phone";
        public static string operatingSystem => "Android OS 10 / API-29";
        public static string graphicsDeviceName => "StandIn GPU";
        public static string graphicsDeviceVendor => "StandIn";
        public static string graphicsDeviceVersion => "OpenGL ES 3.2";
    }

    /// <summary>PlayerPrefs kept in memory and written to persistentDataPath/playerprefs.json on every change.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values == null)
                {
                    s_Values = new Dictionary<string, object>();
                    if (File.Exists(FilePath))
                    {
                        var raw = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath));
                        foreach (var kv in raw) s_Values[kv.Key] = kv.Value is double d ? (float)d : kv.Value is long l ? (int)l : kv.Value;
                    }
                }
                return s_Values;
            }
        }
        internal static void Reload() => s_Values = null;

        /// <summary>
        /// Each set writes the whole file at once, whereas Unity keeps changes in memory until Save
        /// or a normal quit writes them.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    /// <summary>
    /// The arguments are dropped, unlike Unity, where Range, Header and Tooltip keep them in public
    /// fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } }
}
