/*
 * Notification permission, settings and remote-registration operations, all asynchronous except
 * opening settings.
 */
using System.Threading.Tasks;

namespace BELBEVIO.Device
{
    /// <summary>
    /// NotDetermined is first, so it is the default value of the enum.
    /// </summary>
    public enum NotificationState
    {
        NotDetermined,
        Denied,
        Granted
    }

    public interface INotifications
    {
        void OpenSettings();
        Task<NotificationState> GetStatus();
        Task<bool> RequestPermission();
        Task CancelAll();
        Task<string> GetPushInfo();
        Task RegisterForRemoteNotifications();
        Task UnregistrationForRemoteNotifications();
    }

}
