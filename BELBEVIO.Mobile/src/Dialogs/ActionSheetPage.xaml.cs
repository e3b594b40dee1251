/*
 * Builds the page's content from its XAML, which is compiled at build time.
 */
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ActionSheetPage
    {
        public ActionSheetPage()
        {
            InitializeComponent();
        }
    }
}
