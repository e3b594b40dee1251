/*
 * Code-behind for a XAML resource dictionary, compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Theming
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElementStyling : ResourceDictionary
    {
        public ElementStyling()
        {
            // Loads the XAML-declared entries; without this call the dictionary stays empty.
            InitializeComponent();
        }
    }
}
