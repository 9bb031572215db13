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
        public static float realtimeSinceStartup => unscaledTime;
        public static double realtimeSinceStartupAsDouble => unscaledTime;
        public static float timeSinceLevelLoad => time - s_LevelLoadTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedTime => time;
        public static float smoothDeltaTime => deltaTime;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        public static float timeScale { get => s_TimeScale; set => s_TimeScale = Math.Max(0f, value); }
        static float s_LevelLoadTime;

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            deltaTime = step * s_TimeScale;
            time += deltaTime;
        }
        internal static void LevelLoaded() => s_LevelLoadTime = time;
        internal static void ResetClock() { time = unscaledTime = deltaTime = unscaledDeltaTime = 0f; frameCount = 0; s_TimeScale = 1f; s_LevelLoadTime = 0f; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        /// <summary>Every line logged, for the tests; printed to the console unless Quiet.</summary>
        public static readonly List<string> Lines = new List<string>();
        public static bool Quiet;
        public static bool isDebugBuild => true;
        public static event Action<string, LogType> Logged;

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            lock (Lines) Lines.Add(text);
            if (!Quiet) Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            Logged?.Invoke(text, type);
        }
        public static void Log(object message) => Write(LogType.Log, message);
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { Chinese = 6, English = 10, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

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
        public static string dataPath => AppContext.BaseDirectory;
        public static string temporaryCachePath => Path.GetTempPath();

        /// <summary>Points persistentDataPath (and PlayerPrefs) at another folder; for the start and the tests.</summary>
        public static void SetPersistentDataPath(string path) { s_Persistent = path; PlayerPrefs.Reload(); }
        public static void SetStreamingAssetsPath(string path) { s_Streaming = path; }

        public static string version { get; set; } = "1.0.0";
        public static string identifier => "com.game.example";
        public static string productName => "Game";
        public static string unityVersion => "2019.4.0f1";
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => true;
        public static bool isFocused { get; private set; } = true;
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static SystemLanguage systemLanguage => SystemLanguage.ChineseSimplified;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static bool QuitRequested { get; private set; }
        public static event Action quitting;
        public static event Action<string, string, LogType> logMessageReceived;

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (QuitRequested) return;
            QuitRequested = true;
            Lifecycle.Broadcast("OnApplicationQuit", null);
            quitting?.Invoke();
        }
        public static void OpenURL(string url) => Debug.Log("OpenURL " + url);

        /// <summary>What the player sends when the app goes to the background and back.</summary>
        public static void SendPause(bool pause) => Lifecycle.Broadcast("OnApplicationPause", new object[] { pause });
        public static void SendFocus(bool focus) { isFocused = focus; Lifecycle.Broadcast("OnApplicationFocus", new object[] { focus }); }
        internal static void ResetQuit() => QuitRequested = false;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static float dpi { get; set; } = 440f;
        public static int sleepTimeout { get; set; }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
        public static Rect safeArea => new Rect(0, 0, width, height);
    }
    public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

    public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Home = 278, Menu = 319, Mouse0 = 323 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>Input: the tests press keys and buttons for one frame with Press.</summary>
    public static class Input
    {
        static readonly HashSet<string> s_Down = new HashSet<string>(), s_Held = new HashSet<string>();
        static int s_Frame = -1;
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 mousePosition { get; set; }
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => default;
        public static bool anyKeyDown => Current().Count > 0;

        static HashSet<string> Current()
        {
            if (s_Frame != Time.frameCount) { s_Down.Clear(); s_Frame = Time.frameCount; }
            return s_Down;
        }
        /// <summary>Presses a key or button (KeyCode name or button name) during the next frame.</summary>
        public static void Press(string keyOrButton) { s_Frame = Time.frameCount + 1; s_Down.Clear(); s_Down.Add(keyOrButton); }
        public static void Hold(string button, bool held) { if (held) s_Held.Add(button); else s_Held.Remove(button); }
        public static bool GetKeyDown(KeyCode key) => Current().Contains(key.ToString());
        public static bool GetKeyDown(string name) => Current().Contains(name);
        public static bool GetKey(KeyCode key) => s_Held.Contains(key.ToString()) || GetKeyDown(key);
        public static bool GetKeyUp(KeyCode key) => false;
        public static bool GetButtonDown(string name) => Current().Contains(name);
        public static bool GetButton(string name) => s_Held.Contains(name) || GetButtonDown(name);
        public static bool GetButtonUp(string name) => false;
        public static bool GetMouseButtonDown(int b) => Current().Contains("Mouse" + b);
        public static bool GetMouseButton(int b) => s_Held.Contains("Mouse" + b) || GetMouseButtonDown(b);
        public static bool GetMouseButtonUp(int b) => false;
        public static float GetAxis(string name) => 0f;
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => "standin-device-0001";
        public static string deviceModel => "StandIn Phone";
        public static string deviceName => "standin";
        public static string operatingSystem => "Android OS 10 / API-29";
        public static string graphicsDeviceName => "StandIn GPU";
        public static string graphicsDeviceVendor => "StandIn";
        public static string graphicsDeviceVersion => "OpenGL ES 3.2";
        public static int systemMemorySize => 4096;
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

        static void Set(string key, object value) { Values[key] = value; Save(); }
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static void SetString(string key, string value) => Set(key, value);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) => Values.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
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
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float height) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int min, int max) { } }
    [AttributeUsage(AttributeTargets.Field)] public class MultilineAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public sealed class RequireComponent : Attribute { public RequireComponent(Type type) { } public RequireComponent(Type a, Type b) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class DisallowMultipleComponent : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteAlways : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string fileName { get; set; } public string menuName { get; set; } public int order { get; set; } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ContextMenu : Attribute { public ContextMenu(string name) { } }
}
