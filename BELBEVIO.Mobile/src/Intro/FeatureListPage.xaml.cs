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
            var parentRowHeight = platformStyling.GetStatusBarHeight();
            // Top padding equals the status bar height so content starts below it; the 20 keeps
            // the arrows off the bottom edge.
            grid.Padding = new Thickness(0, parentRowHeight, 0, 20);
        }
    }
}
