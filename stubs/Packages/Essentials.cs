// Stand-in for the platform half of Xamarin.Essentials, whose netstandard build only throws:
// SecureStorage keeps its values in a file, so they survive a restart as on a phone, and Launcher
// prints the address it would open.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Values are written as plain JSON text in this stub, unlike Xamarin.Essentials, which
    /// encrypts them with the platform's key store.
    /// </summary>
    public static class SecureStorage
    {
        static readonly object sync = new object();

        public static string FilePath { get; set; } = Environment.GetEnvironmentVariable("WELSAZA_STORAGE_FILE")
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "welsaza", "securestorage.json");

        public static Task<string> GetAsync(string key)
        {
            lock (sync)
            {
                return Task.FromResult(Read().TryGetValue(key, out var value) ? value : null);
            }
        }

        public static Task SetAsync(string key, string value)
        {
            lock (sync)
            {
                var values = Read();
                values[key] = value;
                Write(values);
            }
            return Task.CompletedTask;
        }

        public static void RemoveAll()
        {
            lock (sync)
            {
                Write(new Dictionary<string, string>());
            }
        }

        static Dictionary<string, string> Read() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, string>()
            : new Dictionary<string, string>();

        static void Write(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }
    }

    public static class Launcher
    {
        /// <summary>
        /// Every address passed to OpenAsync is kept here, a list that Xamarin.Essentials' Launcher
        /// does not have.
        /// </summary>
        public static List<Uri> Opened { get; } = new List<Uri>();

        public static Task OpenAsync(Uri uri)
        {
            Opened.Add(uri);
            Console.WriteLine($"[launcher] open {uri}");
            return Task.CompletedTask;
        }
    }
}
