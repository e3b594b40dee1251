// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes,
// the analytics service: each call is appended as a line to appcenter.log in the app data folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xamarin.Essentials;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string LogPath => Path.Combine(FileSystem.AppDataDirectory, "appcenter.log");

        internal static void Write(string line) => File.AppendAllText(LogPath, line + Environment.NewLine);

        internal static string Format(IDictionary<string, string> properties) =>
            properties == null ? "" : " " + string.Join(" ", properties.Select(p => $"{p.Key}={p.Value}"));

        /// <summary>
        /// The app secret is ignored and nothing is sent in this stub; unlike the AppCenter SDK,
        /// which starts the given services for that app, it only appends a line naming them to the
        /// log.
        /// </summary>
        public static void Start(string appSecret, params Type[] services) =>
            Write($"Start {string.Join(",", services.Select(s => s.Name))}");

        public static void SetUserId(string userId) => Write($"SetUserId {userId}");

        public static void SetCustomProperties(CustomProperties customProperties) =>
            Write($"SetCustomProperties{Format(customProperties.Values)}");
    }

    public class CustomProperties
    {
        // A cleared property is kept with no value.
        internal Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        public CustomProperties Set(string key, string value)
        {
            Values[key] = value;
            return this;
        }

        public CustomProperties Clear(string key)
        {
            Values[key] = null;
            return this;
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) =>
            AppCenter.Write($"TrackEvent {name}{AppCenter.Format(properties)}");
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null) =>
            AppCenter.Write($"TrackError {exception.GetType().Name}: {exception.Message}{AppCenter.Format(properties)}");
    }
}
