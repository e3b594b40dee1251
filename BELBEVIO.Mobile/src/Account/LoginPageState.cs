/*
 * Names four login page states: default, loading, cancelled and navigating.
 */
namespace BELBEVIO.Account
{
    public enum LoginPageState
    {
        Default,
        Loading,
        Cancelled,
        Navigating
    }
}
