/*
 * Stores objects as JSON text in files under the app data directory, with one file for each key.
 */
using Newtonsoft.Json;
using System.IO;
using Xamarin.Essentials;

namespace BELBEVIO.Device.Impl
{
    public class LocalStorageImpl : ILocalStorageAccess
    {
        /// <summary>
        /// A null object deletes the key's file if it exists, and does nothing if it does not.
        /// Otherwise the serialized object replaces the whole file.
        /// </summary>
        public void Set(object obj, string key)
        {
            var path = ToPath(key);
            if (obj == null)
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                    return;
                }

                return;
            }

            var serializedData = JsonConvert.SerializeObject(obj);
            File.WriteAllText(path, serializedData);
        }

        /// <summary>
        /// Returns null when the file is missing or holds only whitespace. The class constraint is
        /// what lets null be returned for T.
        /// </summary>
        public T Get<T>(string key) where T : class
        {
            var path = ToPath(key);
            if (!File.Exists(path))
                return null;
            var serializedData = File.ReadAllText(path);
            if (string.IsNullOrWhiteSpace(serializedData))
                return null;
            return JsonConvert.DeserializeObject<T>(serializedData);
        }

        public string ToPath(string key)
        {
            // For example, the key "User-1" maps to User-1.data inside AppDataDirectory.
            return Path.Combine(FileSystem.AppDataDirectory, key + ".data");
        }
    }
}
