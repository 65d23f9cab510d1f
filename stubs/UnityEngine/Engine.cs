// Stand-in for the Unity engine, not the engine: the objects, lifecycle, assets and utilities that the
// project's code calls, written from how it calls them, so that it builds and runs here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    /// <summary>Base of engine objects; converts to false once destroyed.</summary>
    public class Object
    {
        internal bool destroyed;
        public string name { get; set; }

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a ? a : null, b ? b : null);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Done at the end of the frame.</summary>
        public static void Destroy(Object obj) => Player.destroyQueue.Add(obj);

        /// <summary>There is one scene here, so nothing needs keeping.</summary>
        public static void DontDestroyOnLoad(Object target) { }

        /// <summary>
        /// Only components that were added are searched, so asking for GameObject or a
        /// ScriptableObject type gives an empty array here, unlike Unity, which also returns loaded
        /// objects of those types; sortMode is ignored.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            Player.components.OfType<T>().Where(c => c).ToArray();

        /// <summary>Serialized lists start empty, as the engine's deserialisation leaves them.</summary>
        internal static T Serialized<T>(T obj)
        {
            foreach (var field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && field.GetValue(obj) == null &&
                    field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    field.SetValue(obj, Activator.CreateInstance(field.FieldType));
            return obj;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject(string name) => this.name = name;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = Serialized(new T { name = name });
            component.gameObject = this;
            components.Add(component);
            Player.Added(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public bool TryGetComponent<T>(out T component)
        {
            component = gameObject.components.Where(c => c).OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal float resumeAt;
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class MonoBehaviour : Component
    {
        /// <summary>Runs to the first yield now, then on in the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { owner = this, routine = routine };
            if (Player.Step(coroutine)) Player.coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject, new() => Serialized(new T { name = typeof(T).Name });
    }

    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Sprite : Object { }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;
        public string text { get; }
    }

    public enum TextAnchor { MiddleLeft }
    public enum FontStyle { Bold }

    [AttributeUsage(AttributeTargets.All)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.All)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.All)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.All)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.All)] public class RequireComponent : Attribute { public RequireComponent(Type type) { } }
    [AttributeUsage(AttributeTargets.All)] public class HelpURLAttribute : Attribute { public HelpURLAttribute(string url) { } }

    public static class Application
    {
        public static bool isPlaying => Player.playing;

        /// <summary>PERSISTENT_DATA_PATH when set, else a folder in this user's local data.</summary>
        public static string persistentDataPath => Directory.CreateDirectory(
            Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") is { Length: > 0 } path ? path
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WindowFramework")).FullName;

        /// <summary>Ends play at the end of this frame.</summary>
        public static void Quit() => Player.quit = true;

        /// <summary>
        /// The link is only printed here, unlike Unity, which opens it in the system browser.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
    }

    /// <summary>
    /// Time.time reads the stopwatch at every call, so it moves on within a frame and is never
    /// scaled, unlike Unity, where it is fixed at the frame's start and follows Time.timeScale.
    /// </summary>
    public static class Time
    {
        /// <summary>Real seconds since play started.</summary>
        public static float time => (float)Player.clock.Elapsed.TotalSeconds;
        public static float unscaledDeltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Mathf
    {
        public static float Max(float a, float b) => Math.Max(a, b);
        public static float Clamp01(float value) => Math.Clamp(value, 0f, 1f);
        public static int RoundToInt(float value) => (int)Math.Round(value);
    }

    public static class Random
    {
        private static readonly System.Random random = new();

        private static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);

        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            float h = Range(hueMin, hueMax) * 6 % 6, s = Range(saturationMin, saturationMax), v = Range(valueMin, valueMax);
            float c = v * s, x = c * (1 - Math.Abs(h % 2 - 1)), m = v - c;
            var (r, g, b) = (int)h switch { 0 => (c, x, 0f), 1 => (x, c, 0f), 2 => (0f, c, x), 3 => (0f, x, c), 4 => (x, 0f, c), _ => (c, 0f, x) };
            return new Color(r + m, g + m, b + m);
        }
    }

    /// <summary>
    /// Equality of this record struct is exact per component, unlike Unity's Vector2 ==, which
    /// treats vectors closer than a small tolerance as equal.
    /// </summary>
    public record struct Vector2(float x, float y)
    {
        public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
    }

    public record struct Rect(float x, float y, float width, float height)
    {
        public float xMin => x;
        public float yMin => y;
        public float xMax => x + width;
        public float yMax => y + height;
        public Vector2 center => new(x + width / 2, y + height / 2);
        public Vector2 position => new(x, y);
        public Vector2 size => new(width, height);
        public bool Overlaps(Rect other) => other.xMax > xMin && other.xMin < xMax && other.yMax > yMin && other.yMin < yMax;
    }

    public record struct Color(float r, float g, float b, float a = 1)
    {
        public static Color clear => new(0, 0, 0, 0);
        public static Color black => new(0, 0, 0);
        public static Color white => new(1, 1, 1);
        public static Color gray => new(0.5f, 0.5f, 0.5f);
        public static Color grey => gray;
    }

    /// <summary>Public fields and [SerializeField] private ones, enums as numbers.</summary>
    public static class JsonUtility
    {
        private static readonly JsonSerializerOptions Options = new()
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { FieldsOnly } }
        };

        private static void FieldsOnly(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object || info.Type.IsValueType) return;
            info.Properties.Clear();
            foreach (var field in info.Type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!field.IsPublic && !field.IsDefined(typeof(SerializeField))) continue;
                var property = info.CreateJsonPropertyInfo(field.FieldType, field.Name);
                property.Get = field.GetValue;
                property.Set = field.SetValue;
                info.Properties.Add(property);
            }
        }

        public static string ToJson(object obj, bool prettyPrint) =>
            JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions(Options) { WriteIndented = prettyPrint });

        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, Options);
    }

    /// <summary>Kept in PlayerPrefs.json in the persistent data folder.</summary>
    public static class PlayerPrefs
    {
        public static string GetString(string key)
        {
            var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            var values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : null;
            return values != null && values.TryGetValue(key, out var value) ? value : "";
        }
    }

    /// <summary>Loads from the Resources folder beside the program; null when there is no such file.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            // Only VisualTreeAsset, StyleSheet, Texture2D and Sprite resolve; any other type, such
            // as TextAsset, gives null here, unlike Unity, which loads any asset type kept under
            // Resources. The asset made carries no file content except a tree's file path.
            var extension = typeof(T) == typeof(UIElements.VisualTreeAsset) ? ".uxml"
                : typeof(T) == typeof(UIElements.StyleSheet) ? ".uss"
                : typeof(T) == typeof(Texture2D) || typeof(T) == typeof(Sprite) ? ".png" : null;
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + extension);
            if (extension == null || !File.Exists(file)) return null;
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = Path.GetFileName(path);
            if (asset is UIElements.VisualTreeAsset tree) tree.file = file;
            return asset;
        }
    }
}
