/*
 * Two states for a notification warning: dismissed or shown.
 */
namespace BELBEVIO.Timeline
{
    public enum NotificationWarningStatus
    {
        Dismiss,
        Show
    }
}
