// Stand-in for UnityEngine.PlayerPrefs (Unity engine): typed key/values kept in PlayerPrefs.json under persistentDataPath,
// written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        // key -> [type ("i", "f", "s"), value]
        static Dictionary<string, string[]> s_Values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, string[]> Values
        {
            get { if (s_Values == null) Load(); return s_Values; }
        }

        internal static void Load()
        {
            s_Values = new Dictionary<string, string[]>();
            if (!File.Exists(FilePath)) return;
            try { s_Values = JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(FilePath)) ?? s_Values; }
            catch (JsonException) { }
        }

        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }

        /// <summary>
        /// Every set writes the file at once, while Unity keeps changes in memory until Save or
        /// quit.
        /// </summary>
        static void Set(string key, string type, string value) { Values[key] = new[] { type, value }; Save(); }

        static bool TryGet(string key, string type, out string value)
        {
            value = null;
            if (!Values.TryGetValue(key, out string[] v) || v.Length != 2 || v[0] != type) return false;
            value = v[1];
            return true;
        }

        public static void SetInt(string key, int value) { Set(key, "i", value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, "f", value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, "s", value ?? ""); }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue)
            => TryGet(key, "i", out string v) ? int.Parse(v, CultureInfo.InvariantCulture) : defaultValue;

        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue)
            => TryGet(key, "f", out string v) ? float.Parse(v, CultureInfo.InvariantCulture) : defaultValue;

        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => TryGet(key, "s", out string v) ? v : defaultValue;

        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }

        public static void DeleteAll() { Values.Clear(); Save(); }
    }
}
