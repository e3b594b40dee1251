/*
 * Names five report page states, including cancelled, report shown and done.
 */
namespace BELBEVIO.Timeline
{
    public enum ReportPageState
    {
        Default,
        Loading,
        Cancelled,
        ShowReport,
        Done
    }
}
