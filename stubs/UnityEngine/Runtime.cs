// Stand-in for the Unity engine (not Unity's code): time, the console log, the application,
// the screen and JsonUtility (handed on to System.Text.Json).
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1f;

        internal static void Advance(float delta)
        {
            frameCount++;
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            deltaTime = delta * timeScale;
            time += deltaTime;
        }

        internal static void ResetState()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = 0f;
            frameCount = 0;
            timeScale = 1f;
        }
    }

    public static class Debug
    {
        /// <summary>
        /// The context object is ignored, and only the message is written to standard output.
        /// </summary>
        public static void Log(object message, Object context = null) => Console.WriteLine(message);
        public static void LogWarning(object message, Object context = null) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message, Object context = null) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static string persistentDataPath => Engine.PersistentDataPath;
        public static bool CanStreamedLevelBeLoaded(string levelName) => Engine.HasScene(levelName);
        public static void Quit() => Engine.QuitRequested = true;
    }

    public static class Screen
    {
        public static bool fullScreen { get; set; } = true;
    }

    public static class JsonUtility
    {
        /// <summary>
        /// System.Text.Json rules apply, so public settable properties are written and private
        /// fields marked SerializeField are not, unlike Unity's JsonUtility, which handles
        /// serializable fields only.
        /// </summary>
        private static readonly JsonSerializerOptions Options = new JsonSerializerOptions { IncludeFields = true, IgnoreReadOnlyProperties = true };
        private static readonly JsonSerializerOptions Pretty = new JsonSerializerOptions(Options) { WriteIndented = true };

        public static string ToJson(object obj, bool prettyPrint = false)
            => obj == null ? "" : JsonSerializer.Serialize(obj, obj.GetType(), prettyPrint ? Pretty : Options);

        public static T FromJson<T>(string json)
            => string.IsNullOrWhiteSpace(json) ? default : JsonSerializer.Deserialize<T>(json, Options);
    }
}
