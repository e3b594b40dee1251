using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Dialogs
{
    /// <summary>
    /// The network banner: shown at the top of its page while the page's IsNetworkAvailable is
    /// false.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StaticAlertPage : ContentView
    {
        public StaticAlertPage()
        {
            InitializeComponent();
        }
    }
}
