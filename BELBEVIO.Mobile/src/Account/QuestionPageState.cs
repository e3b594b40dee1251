/*
 * Names four question page states: default, loading, result and correct.
 */
namespace BELBEVIO.Account
{
    public enum QuestionPageState
    {
        Default,
        Loading,
        Result,
        Correct
    }
}
