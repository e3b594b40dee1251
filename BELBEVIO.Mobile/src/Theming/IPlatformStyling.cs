/*
 * Platform hooks to set status bar text shade, show it, and report its height.
 */
namespace BELBEVIO.Theming
{
    public interface IPlatformStyling
    {
        void BarTextLight();
        void BarTextDark();
        void ShowStatusBar();
        int GetStatusBarHeight();
    }
}
