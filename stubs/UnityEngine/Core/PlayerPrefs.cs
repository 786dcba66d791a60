// Stands in for the Unity engine's PlayerPrefs: int, float and string values by key, kept in the text file
// named by PlayerPrefs.FilePath (a stand-in control; one key per line: type, key, value, tab separated,
// floats in round-trip form, strings escaped). Written on Save() and on EngineLoop.Quit(); without a
// FilePath the values live in memory only.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();
        static string s_FilePath;

        // Setting it drops the values held and loads that file if it exists.
        public static string FilePath
        {
            get { return s_FilePath; }
            set
            {
                s_FilePath = value;
                s_Values.Clear();
                if (!string.IsNullOrEmpty(value) && File.Exists(value))
                {
                    Load(value);
                }
            }
        }

        public static void SetInt(string key, int value)
        {
            s_Values[key] = value;
        }

        public static void SetFloat(string key, float value)
        {
            s_Values[key] = value;
        }

        public static void SetString(string key, string value)
        {
            s_Values[key] = value ?? "";
        }

        // A key holding another type reads as the default, as in the engine.
        public static int GetInt(string key, int defaultValue = 0)
        {
            object v;
            return s_Values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue = 0f)
        {
            object v;
            return s_Values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            object v;
            return s_Values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
        }

        public static bool HasKey(string key)
        {
            return s_Values.ContainsKey(key);
        }

        public static void DeleteKey(string key)
        {
            s_Values.Remove(key);
        }

        public static void DeleteAll()
        {
            s_Values.Clear();
        }

        /// <summary>
        /// Unlike the engine, which keeps prefs in a per-platform store (the registry on Windows, a
        /// plist on macOS), this writes a text file. It writes a temporary file first and then
        /// moves it over the real one, so if the write throws, the old file stays as it was.
        /// </summary>
        public static void Save()
        {
            if (string.IsNullOrEmpty(s_FilePath))
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in s_Values)
            {
                string type;
                string text;
                if (kv.Value is int)
                {
                    type = "int";
                    text = ((int)kv.Value).ToString(CultureInfo.InvariantCulture);
                }
                else if (kv.Value is float)
                {
                    type = "float";
                    text = ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture);
                }
                else
                {
                    type = "string";
                    text = Escape((string)kv.Value);
                }
                sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(text).Append('\n');
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(s_FilePath));
            Directory.CreateDirectory(dir);
            string temp = s_FilePath + ".tmp";
            File.WriteAllText(temp, sb.ToString(), new UTF8Encoding(false));
            File.Move(temp, s_FilePath, true);
        }

        static void Load(string path)
        {
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string[] parts = line.Split('\t');
                if (parts.Length != 3)
                {
                    continue;
                }
                string key = Unescape(parts[1]);
                switch (parts[0])
                {
                    case "int":
                        s_Values[key] = int.Parse(parts[2], CultureInfo.InvariantCulture);
                        break;
                    case "float":
                        s_Values[key] = float.Parse(parts[2], CultureInfo.InvariantCulture);
                        break;
                    case "string":
                        s_Values[key] = Unescape(parts[2]);
                        break;
                }
            }
        }

        static string Escape(string s)
        {
            return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");
        }

        static string Unescape(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '\\' && i + 1 < s.Length)
                {
                    char n = s[++i];
                    sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
