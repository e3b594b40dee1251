/*
 * Xamarin.Forms page code-behind whose constructor only builds its XAML-declared layout.
 */
using Xamarin.Forms;

namespace BELBEVIO.Admin
{
    public partial class AdminPage : ContentPage
    {
        public AdminPage()
        {
            InitializeComponent();
        }
    }
}
