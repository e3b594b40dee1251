/*
 * Evaluation data operations. DownloadReport reports its outcome as a success flag paired with a
 * reason string. GetNotifications takes the UTC time of the last run.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BELBEVIO.Data
{
    public interface IEvaluationService
    {
        Task<(bool success, string reason)> DownloadReport();
        Task<string> GetTimelineWebUri();
        Task<List<Evaluation>> GetTimeline();
        Task<List<Notification>> GetNotifications(System.DateTime lastRunUtc);
    }
}
