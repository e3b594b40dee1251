/*
 * Drives this page's animations from its view model's PageState. The constructor uses the
 * platform's status bar height to pull the grid up by that height and pad its content back down.
 * On each appearance the page subscribes to PageState and plays animations stored in its
 * Resources. Loading swaps the submit button for the activity indicator, Result swaps them back,
 * and Correct fades the question out and then fades the password resource in.
 */
using System;
using System.Threading.Tasks;
using ReactiveUI;
using BELBEVIO.Theming;
using Xamanimation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BELBEVIO.Account
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetQuestionPage : ContentPage
    {        
        private IDisposable pageStateSubscription;

        public ResetQuestionPage(IPlatformStyling platformStyling)
        {
            InitializeComponent();
            var statusBarHeight = platformStyling.GetStatusBarHeight();
            
            // With a status bar height of 20, top padding is 32 + 40 = 72, and the -20 margin
            // below lifts the grid by 20.
            grid.Padding = new Thickness(32, 32 + statusBarHeight * 2, 32, 32);
            grid.Margin = new Thickness(0, statusBarHeight * -1, 0, 0);
            networkHeader.Padding = new Thickness(0, statusBarHeight, 0, 0);
        }
        
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Disposing first stops a repeat OnAppearing from stacking subscriptions.
            pageStateSubscription?.Dispose();
            // BindingContext must already be a ResetQuestionViewModel, or the cast yields null and
            // this line throws.
            pageStateSubscription = (BindingContext as ResetQuestionViewModel).WhenAnyValue(x => x.PageState)
                .Subscribe(async state =>
                {
                    // Any other state plays no animation.
                    switch (state)
                    {
                        case QuestionPageState.Loading:
                            await OnAttempt();
                            break;
                        case QuestionPageState.Result:
                            await OnResult();
                            break;
                        case QuestionPageState.Correct:
                            await OnCorrectAnswer();
                            break;
                    }
                });            
        }

        public async Task OnCorrectAnswer()
        {
            await (Resources["questionFadeOutAnimation"] as FadeOutAnimation).Begin();
            // This half-second pause keeps the fade-out and the fade-in from overlapping.
            await Task.Delay(500);
            await (Resources["passwordFadeInAnimation"] as FadeInAnimation).Begin();
        }
        
        public async Task OnAttempt()
        {
            // Each Begin is awaited, so the button finishes scaling out before the activity
            // indicator scales in.
            await (Resources["submitButtonScaleOutAnimation"] as ScaleToAnimation).Begin();
            await (Resources["activityScaleInAnimation"] as ScaleToAnimation).Begin();
        }
        
        public async Task OnResult()
        {
            await (Resources["activityScaleOutAnimation"] as ScaleToAnimation).Begin();
            await (Resources["submitButtonScaleInAnimation"] as ScaleToAnimation).Begin();
        }
    }
}
