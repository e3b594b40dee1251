/*
 * Title and message pair, returned in lists by IEvaluationService.GetNotifications.
 */
namespace BELBEVIO.Data
{
    public class Notification
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
