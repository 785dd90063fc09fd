// Stand-in helper for Xamarin.Essentials' SecureStorage and Preferences: a key/value file in the app's data folder
// (FileSystem.AppDataDirectory), re-read on each access so values survive a restart.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Xamarin.Essentials
{
    internal sealed class KeyValueFile
    {
        readonly string _fileName;
        readonly object _gate = new object();

        public KeyValueFile(string fileName)
        {
            _fileName = fileName;
        }

        string FilePath => Path.Combine(FileSystem.AppDataDirectory, _fileName);

        public bool TryGet(string key, out string value)
        {
            lock (_gate)
                return Load().TryGetValue(key, out value);
        }

        public void Set(string key, string value)
        {
            lock (_gate)
            {
                var values = Load();
                values[key] = value;
                Save(values);
            }
        }

        public bool Remove(string key)
        {
            lock (_gate)
            {
                var values = Load();
                if (!values.Remove(key))
                    return false;
                Save(values);
                return true;
            }
        }

        public void Clear()
        {
            lock (_gate)
                Save(new Dictionary<string, string>());
        }

        Dictionary<string, string> Load()
        {
            var values = new Dictionary<string, string>(StringComparer.Ordinal);
            string path = FilePath;
            if (!File.Exists(path))
                return values;
            foreach (string line in File.ReadAllLines(path))
            {
                int tab = line.IndexOf('\t');
                if (tab <= 0)
                    continue;
                values[Decode(line.Substring(0, tab))] = Decode(line.Substring(tab + 1));
            }
            return values;
        }

        void Save(Dictionary<string, string> values)
        {
            string path = FilePath, temp = path + ".tmp";
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var lines = new List<string>();
            foreach (var pair in values)
                lines.Add(Encode(pair.Key) + "\t" + Encode(pair.Value));
            File.WriteAllLines(temp, lines);
            if (File.Exists(path))
                File.Replace(temp, path, null);
            else
                File.Move(temp, path);
        }

        static string Encode(string text) => Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        static string Decode(string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));
    }
}
