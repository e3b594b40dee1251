	/*
	 * Code-behind for a Xamarin.Forms page that only loads its XAML layout.
	 */
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	namespace BELBEVIO.Account
	{
		public partial class SettingsPage : ContentPage
		{
			public SettingsPage()
			{
				// Builds the page's controls from the matching XAML markup.
				InitializeComponent();
			}
		}
	}
