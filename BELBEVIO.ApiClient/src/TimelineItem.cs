/*
 * A single timeline step with pending and completed dates, a two-value state and an optional group
 * of documents.
 */
using System;

namespace BELBEVIO.ApiClient
{
    public enum TimelineItemState
    {
        Pending,
        Completed
    }

    public class TimelineItem
    {
        public Guid Id { get; set; }

        public string Title { get; set; }

        public string Description { get; set; }

        public string ItemType { get; set; }

        /// <summary>
        /// Nullable, so a missing or null date stays null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? DatePending { get; set; }

        public DateTime? DateCompleted { get; set; }

        public TimelineItemState Status { get; set; }

        public TimelineDoc Documents { get; set; }
    }
}
