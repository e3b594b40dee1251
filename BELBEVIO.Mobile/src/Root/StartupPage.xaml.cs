/*
 * Shows a startup splash with its content padded below the platform status bar. When the page
 * appears it starts the entrance animations kept in its resources. Once the view model's IsBusy
 * turns false, it fades out the logo, label and indicator together and then shows the status bar
 * again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using BELBEVIO.Theming;
using Xamanimation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Root
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StartupPage : ContentPage
    {
        private readonly IPlatformStyling platformStyling;

        public StartupPage(IPlatformStyling platformStyling)
        {
            this.platformStyling = platformStyling;
            NavigationPage.SetHasNavigationBar(this, false);
            // This must run before the grid field is used below, since it builds the XAML and
            // assigns the named elements.
            InitializeComponent();

            var topPadding = this.platformStyling.GetStatusBarHeight();

            this.grid.Padding = new Thickness(0, topPadding, 0, 0);
        }

        /// <summary>
        /// WhenAnyValue emits the current IsBusy first, so if loading already finished, the exit
        /// fades start at once.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            (this.BindingContext as StartupViewModel)
                .WhenAnyValue(x => x.IsBusy)
                .Where(x => !x)
                .Subscribe(async _ => await this.ExitingAnimation());

            (this.Resources["TranslateToAnimation"] as TranslateToAnimation).Begin();
            (this.Resources["labelFadeAnimation"] as FadeInAnimation).Begin();
            (this.Resources["activityAnimation"] as StoryBoard).Begin();
        }

        private async Task ExitingAnimation()
        {
            var blowAwayLogo = this.Resources["blowAwayLogo"] as FadeOutAnimation;
            var blowAwayLabel = this.Resources["blowAwayLabel"] as FadeOutAnimation;
            var blowAwayIndicator = this.Resources["blowAwayIndicator"] as FadeOutAnimation;

            // The three fades run concurrently, and the status bar appears only after all of them
            // complete.
            await Task.WhenAll(blowAwayLogo.Begin(), blowAwayLabel.Begin(), blowAwayIndicator.Begin());

            this.platformStyling.ShowStatusBar();
        }
    }
}
