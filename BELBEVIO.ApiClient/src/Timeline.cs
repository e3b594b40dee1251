/*
 * An evaluation timeline with status, reference number, last update time and items; TimelineDoc
 * groups the institutions attached to an item.
 */
using System;

namespace BELBEVIO.ApiClient
{
    public class Timeline
    {
        public Guid Id { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string EvalType { get; set; }

        public string ReferenceNumber { get; set; }

        public DateTime DateUpdated { get; set; }

        /// <summary>
        /// Stays null when the payload has no items, because no empty array is assigned.
        /// </summary>
        public TimelineItem[] Items { get; set; }
    }

    public class TimelineDoc
    {
        public Institution[] Institutions { get; set; }
    }
}
