/*
 * Names four timeline page states: loading, welcome, body shown and done.
 */
using BELBEVIO.Utilities;

namespace BELBEVIO.Timeline
{
    public enum PageStatus
    {
        Loading,
        ShowWelcome,
        ShowBody,
        Done
    }
}
