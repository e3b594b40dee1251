using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Theming
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ElementStyling : ResourceDictionary
    {
    }
}
