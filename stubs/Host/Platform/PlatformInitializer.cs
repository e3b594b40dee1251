// Stand-in for the platform head's services (the Android and iOS projects): status bar styling,
// push notification permission and registration, and the store rating prompt, each printing
// what the phone would do.
using System;
using System.IO;
using System.Threading.Tasks;
using BELBEVIO.Device;
using BELBEVIO.Theming;
using Prism;
using Prism.Ioc;
using Xamarin.Essentials;

namespace BELBEVIO.Host.Platform
{
    public class HostPlatformInitializer : IPlatformInitializer
    {
        public HostPlatformStyling Styling { get; } = new HostPlatformStyling();

        public HostNotifications Notifications { get; } = new HostNotifications();

        public HostRatingService Rating { get; } = new HostRatingService();

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance<IPlatformStyling>(Styling);
            containerRegistry.RegisterInstance<INotifications>(Notifications);
            containerRegistry.RegisterInstance<IRatingService>(Rating);
        }
    }

    public class HostPlatformStyling : IPlatformStyling
    {
        public const int StatusBarHeight = 20;

        public void BarTextLight() => Console.WriteLine("[status bar] light text");

        public void BarTextDark() => Console.WriteLine("[status bar] dark text");

        public void ShowStatusBar() => Console.WriteLine("[status bar] shown");

        public int GetStatusBarHeight() => StatusBarHeight;
    }

    /// <summary>
    /// The permission stays NotDetermined until answered (Answer, the host's "allow yes|no");
    /// asking while not answered shows the phone's prompt and waits for the answer. The phone
    /// keeps the answer across restarts (a file in the app data folder).
    /// </summary>
    public class HostNotifications : INotifications
    {
        TaskCompletionSource<bool> prompt;

        static string StateFile => Path.Combine(FileSystem.AppDataDirectory, "notification-permission");

        public NotificationState State => File.Exists(StateFile) ? Enum.Parse<NotificationState>(File.ReadAllText(StateFile)) : NotificationState.NotDetermined;

        /// <summary>
        /// True while the phone's permission prompt is on screen.
        /// </summary>
        public bool IsAsking => prompt != null;

        public void Answer(bool allow)
        {
            File.WriteAllText(StateFile, (allow ? NotificationState.Granted : NotificationState.Denied).ToString());
            Console.WriteLine($"[phone] notifications {(allow ? "allowed" : "not allowed")}");
            var asked = prompt;
            prompt = null;
            asked?.TrySetResult(allow);
        }

        public Task<NotificationState> GetStatus() => Task.FromResult(State);

        public Task<bool> RequestPermission()
        {
            if (State != NotificationState.NotDetermined)
                return Task.FromResult(State == NotificationState.Granted);
            if (prompt == null)
            {
                prompt = new TaskCompletionSource<bool>();
                Console.WriteLine("[phone] asks: allow BELBEVIO to send you notifications? (allow yes|no)");
            }
            return prompt.Task;
        }

        public void OpenSettings() => Console.WriteLine("[phone] opens the app's notification settings");

        public Task CancelAll()
        {
            Console.WriteLine("[phone] removes all notifications of the app");
            return Task.CompletedTask;
        }

        /// <summary>
        /// The install id, made once and kept in the app data folder.
        /// </summary>
        public Task<string> GetPushInfo()
        {
            var file = Path.Combine(FileSystem.AppDataDirectory, "install-id");
            if (!File.Exists(file))
                File.WriteAllText(file, Guid.NewGuid().ToString());
            return Task.FromResult(File.ReadAllText(file));
        }

        public Task RegisterForRemoteNotifications()
        {
            Console.WriteLine("[phone] registers for remote notifications");
            return Task.CompletedTask;
        }

        public Task UnregistrationForRemoteNotifications()
        {
            Console.WriteLine("[phone] unregisters from remote notifications");
            return Task.CompletedTask;
        }
    }

    public class HostRatingService : IRatingService
    {
        public void OpenStoreReviewPage(string appId = "com.belbevio.app") => Console.WriteLine($"[store] review page of {appId}");

        public void OpenStoreListing(string appId = "com.belbevio.app") => Console.WriteLine($"[store] listing of {appId}");

        public void ShowRatingPrompt() => Console.WriteLine("[store] rating prompt");
    }
}
