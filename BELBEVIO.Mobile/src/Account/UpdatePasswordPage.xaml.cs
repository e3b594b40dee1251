/*
 * Lays the page's grid out under the status bar and, while it is shown, follows the view model's
 * IsBusy flag, swapping the submit button and an activity indicator with scale animations from the
 * page resources, in sequence.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using BELBEVIO.Theming;
using Xamanimation;
using Xamarin.Forms;

namespace BELBEVIO.Account {
    public partial class UpdatePasswordPage : ContentPage {
        private IDisposable busySubscription;

        public UpdatePasswordPage(IPlatformStyling platformStyling) {
            InitializeComponent();
            var statusBarHeight = platformStyling.GetStatusBarHeight();
            // With a status bar height of 20, the top padding is 72 and the margin below pulls the
            // grid up by 20, so content sits 52 below its normal spot.
            grid.Padding = new Thickness(32, 32 + statusBarHeight * 2, 32, 32);
            grid.Margin = new Thickness(0, statusBarHeight * -1, 0, 0);
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // Disposing first stops a repeat OnAppearing from stacking subscriptions.
            busySubscription?.Dispose();
            // BindingContext must already be an UpdatePasswordViewModel here.
            busySubscription = (BindingContext as UpdatePasswordViewModel)
                .WhenAnyValue(x => x.IsBusy)
                .Subscribe(async busy => {
                    if (busy) {
                        await OnAttempt();
                    } else {
                        await OnResult();
                    }
                });
        }

        /// <summary>
        /// Each animation is awaited, so the button finishes shrinking before the indicator grows;
        /// OnResult runs the reverse order.
        /// </summary>
        public async Task OnAttempt() {
            await (Resources["submitButtonScaleOutAnimation"] as ScaleToAnimation).Begin();
            await (Resources["activityScaleInAnimation"] as ScaleToAnimation).Begin();
        }

        public async Task OnResult() {
            await (Resources["activityScaleOutAnimation"] as ScaleToAnimation).Begin();
            await (Resources["submitButtonScaleInAnimation"] as ScaleToAnimation).Begin();
        }
    }
}
