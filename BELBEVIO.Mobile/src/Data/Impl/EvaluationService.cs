using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BELBEVIO.ApiClient;
using Refit;

namespace BELBEVIO.Data.Impl
{
    /// <summary>
    /// The signed-in user's evaluations from the API, mapped onto the app's data types. The
    /// calls carry no Authorization of their own: the client's handler adds the user's token.
    /// </summary>
    public class EvaluationService : IEvaluationService
    {
        readonly ApiClientFactory apiClientFactory;
        readonly IAppSettings appSettings;

        public EvaluationService(ApiClientFactory apiClientFactory, IAppSettings appSettings)
        {
            this.apiClientFactory = apiClientFactory;
            this.appSettings = appSettings;
        }

        IApiClient Api => this.apiClientFactory.Client;

        public async Task<List<Evaluation>> GetTimeline()
        {
            var timeline = await this.Api.GetTimeline();
            return timeline.Select(x => new Evaluation
            {
                Id = x.Id,
                Description = x.Description,
                Status = x.Status,
                ReferenceNumber = x.ReferenceNumber,
                EvalType = x.EvalType,
                DateUpdated = x.DateUpdated,
                Items = x.Items?.Select(ToItem).ToArray()
            }).ToList();
        }

        /// <summary>
        /// WebTimelineFormatUri filled with a fresh web timeline token.
        /// </summary>
        public async Task<string> GetTimelineWebUri()
        {
            var token = await this.Api.GetWebTimelineAccessToken();
            return string.Format(this.appSettings.WebTimelineFormatUri, token.Value);
        }

        /// <summary>
        /// (true, the report's HTML), or (false, why the API refused it).
        /// </summary>
        public async Task<(bool success, string reason)> DownloadReport()
        {
            try
            {
                return (true, await this.Api.DownloadReport());
            }
            catch (ApiException ex)
            {
                return (false, ex.Message);
            }
        }

        public async Task<List<Notification>> GetNotifications(DateTime lastRunUtc)
        {
            var notifications = await this.Api.GetNotifications(new NotificationArgs
            {
                LocaleCode = CultureInfo.CurrentCulture.Name,
                LastRequest = new DateTimeOffset(DateTime.SpecifyKind(lastRunUtc, DateTimeKind.Utc))
            });
            return notifications.Select(x => new Notification { Title = x.Title, Message = x.Message }).ToList();
        }

        static EvaluationItem ToItem(TimelineItem item) => new EvaluationItem
        {
            Id = item.Id,
            Title = item.Title,
            Description = item.Description,
            ItemType = item.ItemType,
            DatePending = item.DatePending,
            DateCompleted = item.DateCompleted,
            Status = item.Status == TimelineItemState.Completed ? "Completed" : "Pending",
            ItemDetails = ToDetails(item.Documents)
        };

        /// <summary>
        /// One row per document: the institution, then the credential and year, e.g. "Bachelor of
        /// Science, 2015". Null when the item has no documents.
        /// </summary>
        static EvaluationItemDetail[] ToDetails(TimelineDoc documents)
        {
            var details = (documents?.Institutions ?? new Institution[0])
                .SelectMany(institution => (institution.Documents ?? new Document[0]).Select(document => new EvaluationItemDetail
                {
                    Title = institution.Name,
                    Details = $"{document.CredentialName}, {document.YearAwarded}",
                    Status = document.Status,
                    Order = document.Sequence
                }))
                .OrderBy(x => x.Order)
                .ToArray();
            // The row template shows the institution once, above its first row.
            for (var i = 0; i < details.Length; i++)
                details[i].IsFirstInTitle = i == 0 || details[i - 1].Title != details[i].Title;
            return details.Length == 0 ? null : details;
        }
    }
}
