/*
 * Builds a reset-password page with no navigation bar and lays its content out under the platform
 * status bar.
 */
using Xamarin.Forms;

using BELBEVIO.Theming;
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Account
{
    public partial class ResetPasswordPage : ContentPage
    {
        public ResetPasswordPage( IPlatformStyling platformStyling)
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();

            var statusBarHeight = platformStyling.GetStatusBarHeight();
            // With a status bar of height 20, top padding becomes 72 and the margin is -20, so the
            // layout sits 52 below the screen top.
            grid.Padding = new Thickness( 32, 32 + (statusBarHeight * 2), 32, 32 );
            grid.Margin = new Thickness(0, statusBarHeight * -1, 0, 0);
            networkHeader.Padding = new Thickness(0, statusBarHeight, 0, 0);
        }
    }
}
