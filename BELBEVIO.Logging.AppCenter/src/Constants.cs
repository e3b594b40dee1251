/*
 * Holds the per-platform App Center key string passed to AppCenter.Start.
 */
namespace BELBEVIO.Logging.AppCenter
{
    public static class Constants
    {
        public const string AppCenterToken = "ios=YOUR_IOS_APP_SECRET;android=YOUR_ANDROID_APP_SECRET";
    }
}
