/*
 * Code-behind page that shows its ActivityIndicator while a web navigation is in progress and
 * hides it again once navigation finishes.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Timeline
{
    [SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
    public partial class WebPage : ContentPage
    {
        public WebPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Navigated is raised whether the load succeeded or failed, so the indicator does not stay
        /// visible after an error.
        /// </summary>
        private void WebView_OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            ActivityIndicator.IsVisible = false;
        }

        private void WebView_OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            ActivityIndicator.IsVisible = true;
        }
    }
}
