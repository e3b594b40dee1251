/*
 * Builds a page from its compiled XAML and hides the navigation bar, setting that before the
 * content is built.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Intro
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationPage : ContentPage
    {
        public NotificationPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }
    }
}
