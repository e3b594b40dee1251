/*
 * Fixed settings for push registration: the hub listen connection string and hub name, one
 * template body per platform, and two key strings.
 */
namespace BELBEVIO.Data
{
    public class PushConstants
    {
        public const string ListenConnectionString = "Endpoint=sb://pushhub.servicebus.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=<SHARED_ACCESS_KEY>";
        public const string NotificationHubName = "wespnhub";

        /// <summary>
        /// $(messageParam) and $(titleParam) are template slots filled per message; the APNS body
        /// carries only the message, the FCM body both title and message.
        /// </summary>
        public const string APNSTemplateBody = "{\"aps\":{\"alert\":\"$(messageParam)\"}}";
        public const string FCMTemplateBody = "{\"notification\":{\"title\":\"$(titleParam)\",\"body\":\"$(messageParam)\"}}";
        public const string PNSChannel = "APNS-Push-Token";
        /// <summary>
        /// Static but not const, so unlike the other members it can be reassigned at runtime.
        /// </summary>
        public static string ActiveRefNumber = "Active-Ref-Number";
    }
}
