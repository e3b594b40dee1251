/*
 * Code-behind for an alert page whose XAML layout is compiled ahead of time.
 */
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Dialogs
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AlertPage
	{
		public AlertPage()
		{
			// Builds the controls declared in the page's XAML.
			InitializeComponent();
		}
	}
}
