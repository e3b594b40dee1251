/*
 * Shows a page without a navigation bar, its grid stretched up behind the status bar while content
 * stays below it.
 */
using BELBEVIO.Theming;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Intro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GdprPage : ContentPage
    {
        public GdprPage(IPlatformStyling platformStyling)
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            int barHeight = platformStyling.GetStatusBarHeight();
            // Padding offsets the negative margin below, e.g. barHeight 24 gives top padding 68
            // and margin -24, so content starts 20 below the bar.
            grid.Padding = new Thickness(20, 20 + barHeight * 2, 20, 20);
            grid.Margin = new Thickness(0, barHeight * -1, 0, 0);
        }
    }
}
