// Stand-in for Unity's Time, Debug (to standard output), Application, LayerMask, the yield
// instructions and the script attributes.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt) { deltaTime = dt * timeScale; time += deltaTime; frameCount++; }
        internal static void ResetTime() { deltaTime = 0; time = 0; frameCount = 0; timeScale = 1f; }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => LogException(exception, null);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception.ToString());

        static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            string prefix = type switch { LogType.Log => "", LogType.Warning => "[Warning] ", _ => "[" + type + "] " };
            lock (typeof(Debug)) Console.Out.WriteLine(prefix + text);
            // The stack trace passed to logMessageReceived is empty for logs, warnings and errors,
            // and for exceptions it is the whole exception text again. Unity passes a captured
            // stack trace, and for exceptions it gives only the type and message as the condition.
            Application.RaiseLog(text, type == LogType.Exception ? text : "", type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;

        /// <summary>The folder given by the UNITY_PERSISTENT_DATA_PATH setting, else ./PersistentData.</summary>
        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(path)) path = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
                Directory.CreateDirectory(path);
                return path;
            }
        }
        /// <summary>
        /// A fixed string here, whereas Unity returns the version set in the project's Player
        /// Settings.
        /// </summary>
        public static string version => "0.1.0";

        /// <summary>There is no browser: the URL is printed.</summary>
        public static void OpenURL(string url) { lock (typeof(Debug)) Console.Out.WriteLine("[OpenURL] " + url); }

        /// <summary>Ends the stand-in player after the current frame.</summary>
        public static void Quit() { quitting?.Invoke(); EngineHost.QuitRequested = true; }

        internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
    }

    public struct LayerMask
    {
        /// <summary>
        /// Only Unity's built-in layer names are listed. A layer the project defines itself gives
        /// -1 from NameToLayer and is left out of GetMask here, whereas Unity resolves it.
        /// </summary>
        internal static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
            null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null, null };
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
        public static int NameToLayer(string layerName) => Array.IndexOf(s_Names, layerName);
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames) { int l = NameToLayer(n); if (l >= 0) mask |= 1 << l; }
            return mask;
        }
    }

    // Yield instructions

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_Seconds; public WaitForSeconds(float seconds) { m_Seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Attributes

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeReference : Attribute { }
    public abstract class PropertyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : PropertyAttribute { public readonly string header; public HeaderAttribute(string header) { this.header = header; } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } public int order { get; set; } }
}
