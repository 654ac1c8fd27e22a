// Stand-in for the Unity engine's PlayerPrefs: held in memory, and Save writes them to a file in
// Application.persistentDataPath that is read back at the next start.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, string> Values = Read();

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.dat");

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static string GetString(string key) => GetString(key, "");

        public static string GetString(string key, string defaultValue) =>
            Values.TryGetValue(key, out string value) ? value : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value;

        public static void DeleteKey(string key) => Values.Remove(key);

        /// <summary>
        /// Only this call writes to disk, so unsaved changes are lost when the process ends. Unity
        /// also saves PlayerPrefs itself on quit and keeps them in a platform store, not a file.
        /// </summary>
        public static void Save()
        {
            using (BinaryWriter writer = new BinaryWriter(File.Create(FilePath)))
            {
                writer.Write(Values.Count);
                foreach (KeyValuePair<string, string> pair in Values)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value);
                }
            }
        }

        private static Dictionary<string, string> Read()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            if (File.Exists(FilePath))
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(FilePath)))
                {
                    for (int count = reader.ReadInt32(); count > 0; count--)
                    {
                        values[reader.ReadString()] = reader.ReadString();
                    }
                }
            }
            return values;
        }
    }
}
