// Stand-in for Unity's Application, PlayerPrefs, Debug, Gizmos and attributes: plain; preferences
// last for the run unless the host gives them a file, gizmos draw nothing and the log goes to
// standard error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class Application
    {
        public static string dataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin", "Data");
        public static bool isPlaying { get { return true; } }
    }

    public static class PlayerPrefs
    {
        // The file the values are kept in between runs, read when they are first used and written
        // when they change; none keeps them for the run only.
        public static string filePath { get; set; }

        static Dictionary<string, object> store;

        static Dictionary<string, object> values
        {
            get
            {
                if (store == null)
                {
                    store = new Dictionary<string, object>();
                    if (filePath != null && File.Exists(filePath))
                    {
                        foreach (JsonProperty p in JsonDocument.Parse(File.ReadAllText(filePath)).RootElement.EnumerateObject())
                            store[p.Name] = p.Value.ValueKind == JsonValueKind.Number ? p.Value.GetInt32() : p.Value.GetString();
                    }
                }
                return store;
            }
        }

        static void Write()
        {
            if (filePath != null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
                File.WriteAllText(filePath, JsonSerializer.Serialize(store));
            }
        }

        // Drops the values held, so that the next use reads the file again, or starts empty.
        internal static void Reset()
        {
            store = null;
        }

        public static void SetInt(string key, int value)
        {
            values[key] = value;
            Write();
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
            Write();
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            values.Remove(key);
            Write();
        }

        public static void DeleteAll()
        {
            values.Clear();
            Write();
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }
}
