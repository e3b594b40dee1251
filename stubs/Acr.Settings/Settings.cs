// Stand-in for Acr.Settings: Bind<T>() loads T's stored property values from a settings file in
// the app data folder and saves each change; IsEmpty() on string (namespace Acr).
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text.Json;
using Xamarin.Essentials;

namespace Acr
{
    public static class StringExtensions
    {
        public static bool IsEmpty(this string value) => string.IsNullOrWhiteSpace(value);
    }
}

namespace Acr.Settings
{
    public interface ISettings
    {
        T Bind<T>() where T : INotifyPropertyChanged, new();
    }

    public static class CrossSettings
    {
        public static ISettings Current { get; } = new FileSettings();
    }

    class FileSettings : ISettings
    {
        static string FilePath => Path.Combine(FileSystem.AppDataDirectory, "settings.json");

        public T Bind<T>() where T : INotifyPropertyChanged, new()
        {
            var obj = new T();
            var stored = Load();
            foreach (var property in typeof(T).GetProperties())
            {
                if (property.CanWrite && stored.TryGetValue(typeof(T).Name + "." + property.Name, out var value))
                    property.SetValue(obj, value.Deserialize(property.PropertyType));
            }

            obj.PropertyChanged += (sender, e) =>
            {
                var property = typeof(T).GetProperty(e.PropertyName);
                if (property == null)
                    return;
                var current = Load();
                current[typeof(T).Name + "." + e.PropertyName] = JsonSerializer.SerializeToElement(property.GetValue(sender), property.PropertyType);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(current));
            };
            return obj;
        }

        // Read again before each save, so that another bound object's changes are kept.
        static Dictionary<string, JsonElement> Load() => File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
            : new Dictionary<string, JsonElement>();
    }
}
