/*
 * One evaluation as returned in lists by IEvaluationService.GetTimeline: identifiers, status and
 * type text, last update time, and an array of EvaluationItem entries.
 */
using System;

namespace BELBEVIO.Data
{
    public class Evaluation
    {
        public Guid Id { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string ReferenceNumber { get; set; }
        public string EvalType { get; set; }
        public DateTime DateUpdated { get; set; }
        /// <summary>
        /// Has no initializer, so it stays null unless the source fills it.
        /// </summary>
        public EvaluationItem[] Items { get; set; }
    }
}
