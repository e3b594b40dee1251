/*
 * Code-behind for a XAML-compiled resource dictionary whose constructor loads its declared
 * entries.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Theming
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Fonts : ResourceDictionary
    {
        public Fonts()
        {
            InitializeComponent();
        }
    }
}
