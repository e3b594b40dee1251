/*
 * Runs the login screen's animations, offsets its layout under the status bar and sets the status
 * bar text colour. Each time the page appears, it subscribes to the view model's PageState and, on
 * the first appearance only, plays an intro animation. Every PageState change then starts a
 * matching animation sequence, whose animations are looked up by key in the page's resources.
 * Appearing makes the bar text dark and disappearing makes it light. SubscribeAnimations casts
 * BindingContext to LoginViewModel, so the binding context must be set before the page appears.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Timers;
using BELBEVIO.Infrastructure;
using BELBEVIO.Theming;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ReactiveUI;
using Timer = System.Timers.Timer;

namespace BELBEVIO.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        private readonly IPlatformStyling platformStyling;
        /// <summary>
        /// Cleared only after both intro animations finish, so later appearances skip the intro.
        /// </summary>
        private bool firstRun = true;
        private Timer backgroundTimer;
        private IDisposable pageStateSubscription;

        public LoginPage(IPlatformStyling platformStyling)
        {
            this.platformStyling = platformStyling;
            var statusBarHeight = platformStyling.GetStatusBarHeight();
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
            // The negative top margin pulls the grid up under the status bar, and the padding adds
            // that height back. With a 24-unit status bar, the margin top is -24 and the padding
            // top is 56.
            grid.Margin = new Thickness(0, -statusBarHeight, 0, 0);
            grid.Padding = new Thickness(20, 32 + statusBarHeight, 20, 20);
            networkHeader.Padding = new Thickness(25, statusBarHeight, 0, 0);
        }

        protected override async void OnAppearing()
        {
            // Subscribes before the intro plays, so state changes made during the intro are still
            // animated.
            SubscribeAnimations();
            if (firstRun)
            {
                var logoFadeAnimation = Resources["logoFadeAnimation"] as Xamanimation.FadeInAnimation;
                var loginButtonScaleInAnimation = Resources["loginButtonScaleInAnimation"] as Xamanimation.ScaleToAnimation;

                await Task.WhenAll(
                    logoFadeAnimation.Begin(),
                    loginButtonScaleInAnimation.Begin()
                );

                firstRun = false;
            }

            // On the first run this waits for the intro animations to finish before the bar text
            // turns dark.
            platformStyling.BarTextDark();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            platformStyling.BarTextLight();
        }

        public void SubscribeAnimations()
        {
            // OnAppearing calls this on every appearance, so the previous subscription is disposed
            // first to avoid duplicate handlers.
            pageStateSubscription?.Dispose();
            // WhenAnyValue also emits the current PageState when subscribing, so the current
            // state's animation replays on each appearance.
            pageStateSubscription = (BindingContext as LoginViewModel).WhenAnyValue(x => x.PageState).Subscribe(state =>
            {
                // Any other state value starts no animation.
                switch (state)
                {
                    case LoginPageState.Cancelled:
                        OnCancelled();
                        break;
                    case LoginPageState.Loading:
                        OnLoading();
                        break;
                    case LoginPageState.Navigating:
                        OnNavigating();
                        break;
                }
            });
        }

        private async void OnLoading()
        {
            var loginButtonOutAnimation = Resources["loginButtonOutAnimation"] as Xamanimation.ScaleToAnimation;
            var activityScaleInAnimation = Resources["activityScaleInAnimation"] as Xamanimation.ScaleToAnimation;

            // These run one after the other, so the login button has fully shrunk before the
            // activity indicator scales in. OnCancelled runs the reverse order.
            await loginButtonOutAnimation.Begin();

            await activityScaleInAnimation.Begin();
        }

        private async void OnCancelled()
        {
            var activityScaleOutAnimation = Resources["activityScaleOutAnimation"] as Xamanimation.ScaleToAnimation;
            var loginButtonScaleInAnimation = Resources["loginButtonScaleInAnimation"] as Xamanimation.ScaleToAnimation;

            await activityScaleOutAnimation.Begin();

            await loginButtonScaleInAnimation.Begin();
        }

        private async void OnNavigating()
        {
            var emailLabelFadeOutAnimation = Resources["emailLabelFadeOutAnimation"] as Xamanimation.FadeOutAnimation;
            var emailEntryFadeOutAnimation = Resources["emailEntryFadeOutAnimation"] as Xamanimation.FadeOutAnimation;
            var passwordLabelFadeOutAnimation = Resources["passwordLabelFadeOutAnimation"] as Xamanimation.FadeOutAnimation;
            var passwordEntryFadeOutAnimation = Resources["passwordEntryFadeOutAnimation"] as Xamanimation.FadeOutAnimation;
            var forgotPasswordButtonFadeOutAnimation = Resources["forgotPasswordButtonFadeOutAnimation"] as Xamanimation.FadeOutAnimation;
            var actionSheetGridFadeOutAnimation = Resources["actionSheetGridFadeOutAnimation"] as Xamanimation.FadeOutAnimation;

            var logoTranslateDownAnimation =
                Resources["logoTranslateDownAnimation"] as Xamanimation.TranslateToAnimation;
            var activityIndicatorTranslateUpAnimation =
                Resources["activityIndicatorTranslateUpAnimation"] as Xamanimation.TranslateToAnimation;


            var logoTranslateLeftAnimation = Resources["logoTranslateLeftAnimation"] as Xamanimation.FadeOutAnimation;
            var activityIndicatorTranslateRightAnimation =
                Resources["activityIndicatorTranslateRightAnimation"] as Xamanimation.FadeOutAnimation;

            // Each form element fades out in turn, and each fade starts only when the previous one
            // has finished.
            await emailLabelFadeOutAnimation.Begin();
            await emailEntryFadeOutAnimation.Begin();
            await passwordLabelFadeOutAnimation.Begin();
            await passwordEntryFadeOutAnimation.Begin();
            await forgotPasswordButtonFadeOutAnimation.Begin();
            await actionSheetGridFadeOutAnimation.Begin();

            // The logo and the indicator move at the same time, and the step finishes when both
            // are done.
            await Task.WhenAll(logoTranslateDownAnimation.Begin(), activityIndicatorTranslateUpAnimation.Begin());

            // Pauses for half a second before the final pair of animations, which also run in
            // parallel.
            await Task.Delay(500);

            await Task.WhenAll(logoTranslateLeftAnimation.Begin(), activityIndicatorTranslateRightAnimation.Begin());

        }
    }
}
