/*
 * Shows an intro page without a navigation bar, padding its grid below the platform's status bar.
 */
using BELBEVIO.Theming;
using Xamarin.Forms;

namespace BELBEVIO.Intro
{
    public partial class FeatureListPage
    {
        public FeatureListPage(IPlatformStyling platformStyling)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            var statusBarHeight = platformStyling.GetStatusBarHeight();
            // Must follow InitializeComponent, which creates grid.
            grid.Padding = new Thickness(0, statusBarHeight, 0, 20);
        }
    }
}
