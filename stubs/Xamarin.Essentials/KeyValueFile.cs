// Stand-in part of Xamarin.Essentials: the file in the app's data folder that keeps Preferences and
// SecureStorage values across runs (the phone keeps them in its app storage).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Xamarin.Essentials
{
    internal sealed class KeyValueFile
    {
        private readonly string _name;
        private readonly bool _private;

        public KeyValueFile(string name, bool privateToUser)
        {
            _name = name;
            _private = privateToUser;
        }

        public string Get(string key)
        {
            lock (this)
                return Read().TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// A null value removes the key.
        /// </summary>
        public void Set(string key, string value)
        {
            lock (this)
            {
                var values = Read();
                if (value == null)
                    values.Remove(key);
                else
                    values[key] = value;
                Write(values);
            }
        }

        private string Path => System.IO.Path.Combine(FileSystem.AppDataDirectory, _name);

        private Dictionary<string, string> Read()
        {
            var path = Path;
            return File.Exists(path)
                ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();
        }

        /// <summary>
        /// Writes a new file and moves it over the old one, so a crash never leaves half a file.
        /// </summary>
        private void Write(Dictionary<string, string> values)
        {
            var path = Path;
            var temp = path + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(values));
            if (_private && !OperatingSystem.IsWindows())
                File.SetUnixFileMode(temp, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            File.Move(temp, path, true);
        }
    }
}
