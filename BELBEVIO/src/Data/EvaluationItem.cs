/*
 * One step inside an Evaluation: title, status, type, optional pending and completed dates, and
 * its own array of EvaluationItemDetail rows.
 */
using System;

namespace BELBEVIO.Data
{
    public class EvaluationItem
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Both dates are nullable, so an item may carry neither, either or both.
        /// </summary>
        public DateTime? DatePending { get; set; }
        public DateTime? DateCompleted { get; set; }
        public string Status { get; set; }
        public string ItemType { get; set; }
        public EvaluationItemDetail[] ItemDetails { get; set; }
    }
}
