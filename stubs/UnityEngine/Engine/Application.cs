// Stand-in for UnityEngine.Application, Debug and PlayerPrefs (Unity engine). The program (player/ or a
// test) sets the version and paths that Unity would take from the build; Debug writes to the console;
// PlayerPrefs keep their values in a JSON file under the persistent data path.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Values that Unity takes from the build or the operating system are plain settable properties
    /// here, permissions are always granted, and Quit only raises a flag for the loop instead of
    /// ending the process.
    /// </summary>
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public static string version { get; set; } = "0.0.0";
        public static string productName { get; set; } = "Tangle";
        public static string companyName { get; set; } = "Tangle";
        public static string persistentDataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "persistent");
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string dataPath { get; set; } = AppContext.BaseDirectory;
        /// <summary>
        /// Fixed values here, while in Unity isEditor is true in the editor and isPlaying is false
        /// in edit mode.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused { get; private set; } = true;
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static readonly List<string> openedUrls = new List<string>();

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action<bool> focusChanged;
        public static event Func<bool> wantsToQuit;
        public static event Action quitting;

        // Opening a URL belongs to the host; the stand-in records it and logs it.
        public static void OpenURL(string url)
        {
            openedUrls.Add(url);
            Debug.Log("Application.OpenURL: " + url);
        }

        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
                foreach (Func<bool> ask in wantsToQuit.GetInvocationList())
                    if (!ask()) return;
            foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>(true)) EngineLoop.Call(mb, "OnApplicationQuit");
            quitting?.Invoke();
            // The process keeps running; ending it is left to whatever reads
            // EngineLoop.QuitRequested, while Unity quits the player itself.
            EngineLoop.QuitRequested = true;
        }

        // Stand-in hook: the host window gains or loses focus.
        public static void SetFocus(bool focused)
        {
            isFocused = focused;
            focusChanged?.Invoke(focused);
            foreach (var mb in Object.FindObjectsOfType<MonoBehaviour>()) EngineLoop.Call(mb, "OnApplicationFocus", focused);
        }

        // Camera and microphone permissions are granted by the stand-in devices.
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) => new AsyncOperation(null);
        /// <summary>
        /// Always true and never asks the user, unlike Unity, which reports whether the permission
        /// was actually granted.
        /// </summary>
        public static bool HasUserAuthorization(UserAuthorization mode) => true;

        internal static void Log(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public static class Debug
    {
        // A release build unless the program says otherwise (at each launch).
        public static bool isDebugBuild { get; set; }

        static Debug() => EngineLoop.ResetHandlers += () => isDebugBuild = false;

        /// <summary>
        /// The stack trace passed to logMessageReceived is always empty, and the context overloads
        /// drop their object, while Unity passes a trace and uses the context.
        /// </summary>
        static void Write(LogType type, object message)
        {
            var text = message?.ToString() ?? "Null";
            var prefix = type == LogType.Log ? "" : "[" + type + "] ";
            Console.WriteLine(prefix + text);
            Application.Log(text, "", type);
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
        /// <summary>
        /// These do nothing, while Unity draws them in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color = default, float duration = 0) { }
        public static void ClearDeveloperConsole() { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string s_Path;

        static Dictionary<string, object> Values
        {
            get
            {
                var path = Path.Combine(Application.persistentDataPath, "playerprefs.json");
                if (s_Values == null || s_Path != path)
                {
                    s_Path = path;
                    s_Values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : new Dictionary<string, object>();
                }
                return s_Values;
            }
        }

        /// <summary>
        /// Every change writes the whole file at once, while Unity keeps changes in memory until
        /// Save or quit.
        /// </summary>
        static void Set(string key, object value) { Values[key] = value; Save(); }
        static T Get<T>(string key, T fallback) => Values.TryGetValue(key, out var v) ? (T)Convert.ChangeType(v, typeof(T)) : fallback;

        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0) => Get(key, defaultValue);
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, value);
        public static void SetFloat(string key, float value) => Set(key, value);
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { Values.Remove(key); Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(s_Path));
            File.WriteAllText(s_Path, JsonConvert.SerializeObject(Values));
        }
    }
}
