/*
 * Root master-detail page that hides the navigation bar, then loads its XAML layout.
 */
using Xamarin.Forms;

using BELBEVIO.Controls;
using BELBEVIO.Infrastructure;

namespace BELBEVIO.Root
{
	public partial class MainPage : NativeMasterDetailPage
	{
		public MainPage()
		{
			// Applies when a parent NavigationPage displays this page.
			NavigationPage.SetHasNavigationBar(this, false);
			InitializeComponent();
		}
	}
}
