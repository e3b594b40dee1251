/*
 * Innermost level of the evaluation data: one detail row of an EvaluationItem, with a sort Order
 * and a flag marking the first row under a title.
 */
using System;

namespace BELBEVIO.Data
{
    public class EvaluationItemDetail
    {
        public Guid Id { get; set; }
        public string Title { get; set; }
        public string Details { get; set; }
        public string Status { get; set; }
        public int Order { get; set; }
        public bool IsFirstInTitle { get; set; }
    }
}
