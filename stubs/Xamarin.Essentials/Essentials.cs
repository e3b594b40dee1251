// Stand-in for Xamarin.Essentials, the phone's own API: the app data folder, connectivity that
// the host or a test switches, a launcher that prints the address it would open, and secure
// storage kept in a file of the app data folder.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class FileSystem
    {
        // BELBEVIO_DATA names the folder (the host's --data option sets it); else one under home.
        public static string AppDataDirectory
        {
            get
            {
                var dir = Environment.GetEnvironmentVariable("BELBEVIO_DATA");
                if (string.IsNullOrEmpty(dir))
                    dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".belbevio");
                Directory.CreateDirectory(dir);
                return dir;
            }
        }
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess access = NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess => access;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // Called by whoever plays the phone's radio: the host's "network on|off" or a test.
        public static void Switch(bool online)
        {
            access = online ? NetworkAccess.Internet : NetworkAccess.None;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[launcher] {uri}");
            return Task.CompletedTask;
        }
    }

    public static class SecureStorage
    {
        public static Task SetAsync(string key, string value)
        {
            File.WriteAllText(Path.Combine(FileSystem.AppDataDirectory, "secure-" + key), value);
            return Task.CompletedTask;
        }
    }
}
