using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Theming
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElementStyling : ResourceDictionary
    {
        public ElementStyling()
        {
            // Without this call the dictionary stays empty and none of its styles exist.
            InitializeComponent();
        }
    }
}
