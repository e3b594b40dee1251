/*
 * One notification returned by the notifications endpoint, with title and message text.
 */
namespace BELBEVIO.ApiClient
{
    public class NotificationItem
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
