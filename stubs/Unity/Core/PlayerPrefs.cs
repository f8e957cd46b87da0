// Stand-in for UnityEngine.PlayerPrefs (part of the Unity engine, which can't run here).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>Preferences kept in prefs.json in Application.persistentDataPath: loaded on first use, written by Save().</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, object> s_Values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "prefs.json");

        private static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                {
                    using JsonDocument doc = JsonDocument.Parse(File.ReadAllText(FilePath));
                    foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                    {
                        s_Values[p.Name] = p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString()
                            : p.Value.TryGetInt32(out int i) ? i : (object)(float)p.Value.GetDouble();
                    }
                }
                return s_Values;
            }
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value;

        /// <summary>Writes prefs.json (creating the folder).</summary>
        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(Values, new JsonSerializerOptions { WriteIndented = true }));
        }

        /// <summary>Forgets the loaded values so the next use reads the file again (EngineLoop.Reset).</summary>
        internal static void Unload() => s_Values = null;
    }
}
