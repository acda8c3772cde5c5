// Stand-in for Unity's Time, PlayerPrefs, Application, Cursor, QualitySettings and Debug (Unity engine, not available from a registry).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        static double now, unscaled, fixedT;
        static bool inFixed;
        /// <summary>
        /// Every frame advances by this fixed step, also for realtimeSinceStartup, whereas Unity
        /// measures the real time that passed.
        /// </summary>
        internal static float frameTime = 1f / 60f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }
        public static float deltaTime => inFixed ? fixedDeltaTime : frameTime * timeScale;
        /// <summary>
        /// Unity's default fixed timestep is 0.02 seconds, not the 1/60 used here.
        /// </summary>
        public static float fixedDeltaTime { get; set; } = 1f / 60f;
        public static float time => inFixed ? (float)fixedT : (float)now;
        public static double timeAsDouble => inFixed ? fixedT : now;
        public static float realtimeSinceStartup => (float)unscaled;

        internal static void Advance()
        {
            frameCount++;
            now += frameTime * timeScale;
            unscaled += frameTime;
        }
        internal static void BeginFixed() { fixedT += fixedDeltaTime; inFixed = true; }
        internal static void EndFixed() => inFixed = false;
        internal static void ResetTime()
        {
            now = unscaled = fixedT = 0; frameCount = 0; inFixed = false; timeScale = 1f;
            frameTime = 1f / 60f; fixedDeltaTime = 1f / 60f;
        }
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Kept in memory only and lost when the process ends, whereas Unity saves player
        /// preferences to disk.
        /// </summary>
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        public static bool HasKey(string key) => prefs.ContainsKey(key);
        public static void SetString(string key, string value) => prefs[key] = value;
        public static string GetString(string key, string defaultValue = "") => prefs.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public static void SetFloat(string key, float value) => prefs[key] = value;
        public static float GetFloat(string key, float defaultValue = 0) => prefs.TryGetValue(key, out var v) && v is float f ? f : defaultValue;
        public static void DeleteAll() => prefs.Clear();
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32, Stadia = 34, PS5 = 44
    }

    public static class Application
    {
        internal static readonly List<string> openedUrls = new List<string>();
        internal static bool quitRequested;
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;
        public static bool isFocused { get; internal set; } = true;
        public static bool isPlaying => true;
        public static void Quit() => quitRequested = true;
        /// <summary>
        /// This only records the URL and opens nothing, unlike Unity, which hands it to the system.
        /// </summary>
        public static void OpenURL(string url) => openedUrls.Add(url);
        internal static void ResetApplication()
        {
            openedUrls.Clear(); quitRequested = false; platform = RuntimePlatform.LinuxPlayer; isFocused = true;
        }
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }

    public static class QualitySettings
    {
        /// <summary>
        /// This stays at 5 and activeColorSpace always gives Linear, whereas Unity reports the
        /// project's quality level and color space.
        /// </summary>
        static int level = 5;
        public static int GetQualityLevel() => level;
        public static ColorSpace activeColorSpace => ColorSpace.Linear;
    }

    public static class Debug
    {
        internal static readonly List<string> logs = new List<string>();
        internal static bool echo = true;
        static void Write(string level, object message)
        {
            var line = level + message;
            logs.Add(line);
            if (echo) Console.WriteLine(line);
        }
        public static void Log(object message) => Write("", message);
        public static void Log(object message, Object context) => Write("", message);
        public static void LogWarning(object message) => Write("Warning: ", message);
        public static void LogWarning(object message, Object context) => Write("Warning: ", message);
        public static void LogError(object message) => Write("Error: ", message);
        public static void LogError(object message, Object context) => Write("Error: ", message);
        public static void LogException(Exception exception) => Write("Exception: ", exception);
        public static void LogException(Exception exception, Object context) => Write("Exception: ", exception);
    }
}
