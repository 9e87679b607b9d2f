// Stand-in for UnityEngine.PlayerPrefs: string values kept in one JSON file, PlayerPrefs.json, in the
// folder named by the LASTLIE_PREFS_DIR environment variable, else "LastLie" under the user's local
// application data. Loaded on first use; Save writes the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly object _lock = new object();
        static Dictionary<string, string> _values;

        static string FilePath
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("LASTLIE_PREFS_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "LastLie");
                }
                return Path.Combine(dir, "PlayerPrefs.json");
            }
        }

        static Dictionary<string, string> Values
        {
            get
            {
                if (_values == null)
                {
                    string path = FilePath;
                    try
                    {
                        _values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : null;
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning($"PlayerPrefs: could not read {path}: {e.Message}");
                    }
                    _values ??= new Dictionary<string, string>();
                }
                return _values;
            }
        }

        public static string GetString(string key, string defaultValue = "")
        {
            // Under this lock, calls work from any thread in this stub, unlike Unity, which allows
            // PlayerPrefs calls only on the main thread.
            lock (_lock)
            {
                return Values.TryGetValue(key, out string v) ? v : defaultValue;
            }
        }

        public static void SetString(string key, string value)
        {
            lock (_lock)
            {
                Values[key] = value;
            }
        }

        public static void Save()
        {
            lock (_lock)
            {
                if (_values == null)
                {
                    return;
                }
                string path = FilePath;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonSerializer.Serialize(_values, new JsonSerializerOptions { WriteIndented = true }));
            }
        }
    }
}
