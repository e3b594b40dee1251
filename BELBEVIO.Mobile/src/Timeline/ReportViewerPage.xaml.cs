/*
 * Plays the report page's animations in step with the view model's PageState. Each time the page
 * appears it subscribes to PageState changes and looks up the matching animation in the page
 * resources by key. Cancelled scales the activity indicator out, Loading scales it in, and
 * ShowReport swaps the waiting stack for the report web view.
 */
using System;
using System.Threading.Tasks;
using Prism.Navigation;
using ReactiveUI;
using Xamanimation;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Timeline
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReportViewerPage : ContentPage
    {
        /// <summary>
        /// Holds the current PageState subscription so that the next SubscribeAnimations call can
        /// dispose it.
        /// </summary>
        private IDisposable pageStateSubscription;

        public ReportViewerPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            SubscribeAnimations();
        }

        public void SubscribeAnimations()
        {
            // Disposing first stops a repeat OnAppearing from stacking subscriptions.
            pageStateSubscription?.Dispose();
            // BindingContext must already be a ReportViewerViewModel by OnAppearing. WhenAnyValue
            // also emits the current PageState at once, so the matching animation starts as soon
            // as the page appears.
            pageStateSubscription = (BindingContext as ReportViewerViewModel)
                .WhenAnyValue(x => x.PageState)
                .Subscribe(async state =>
                {
                    // Any other PageState value plays no animation.
                    switch (state)
                    {
                        case ReportPageState.Cancelled:
                            OnCancelled();
                            break;
                        case ReportPageState.Loading:
                            OnLoading();
                            break;
                        case ReportPageState.ShowReport:
                            // Only this case is awaited; the async void scale animations return
                            // immediately.
                            await StartAnimation();
                            break;
                    }

                });
        }

        /// <summary>
        /// From ShowReport to a fully visible report: 250 + 300 fade-out + 500 + 400 fade-in = 1450
        /// ms.
        /// </summary>
        async Task StartAnimation()
        {
            await Task.Delay(250);

            var webViewFadeAnimation = Resources["webViewFadeInAnimation"] as FadeInAnimation;
            var passStackFadeAnimation = Resources["passStackFadeOutAnimation"] as FadeOutAnimation;

            // The waiting stack sits above the web view (Opacity 0) in the same grid, so it fades
            // first.
            await passStackFadeAnimation.Begin();
            await Task.Delay(500);
            await webViewFadeAnimation.Begin();
        }

        async void OnLoading()
        {
            // Resource keys must match the XAML. A missing key or a different animation type gives
            // null, and Begin then throws a NullReferenceException.
            var activityScaleInAnimation = Resources["activityScaleInAnimation"] as ScaleToAnimation;
            await activityScaleInAnimation.Begin();
        }

        async void OnCancelled()
        {
            var activityScaleOutAnimation = Resources["activityScaleOutAnimation"] as ScaleToAnimation;
            await activityScaleOutAnimation.Begin();
        }
    }
}
