/*
 * Code-behind for a timeline page that turns view-model state into animations and scroll
 * behaviour. When the page appears it watches the view model's ShowNotificationWarning and
 * PageStatus through ReactiveUI and plays fade and scale animations kept in the page's Resources.
 * Handle_LayoutChanged records the status header's full height, and Handle_Scrolled adds it to the
 * other header heights to decide when the floating button shows. ExpandItem keeps at most one item
 * expanded, fades its details and scrolls it into view. OnAppearing expects BindingContext to
 * already be a TimelineViewModel.
 */
namespace BELBEVIO.Timeline
{
    using Controls;
    using ReactiveUI;
    using Rg.Plugins.Popup.Services;
    using System;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using Xamanimation;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimelinePage : ContentPage
    {
        /// <summary>
        /// Casts BindingContext on every read, so it is null when no context is set or the context
        /// is another type; Handle_Scrolled checks for that.
        /// </summary>
        public TimelineViewModel vm => BindingContext as TimelineViewModel;

        /// <summary>
        /// Written by Handle_LayoutChanged and read by Handle_Scrolled; it stays 0 until the status
        /// header has been laid out.
        /// </summary>
        private double statusHeaderHeight;
        /// <summary>
        /// Both subscriptions are kept in fields so the next OnAppearing can dispose them.
        /// </summary>
        private IDisposable warningSubscription;
        private IDisposable pageStatusSubscription;
        public TimelinePage()
        {
            InitializeComponent();
            // The document rows that TimelinePage.DetailTemplate.cs builds; the item template's
            // detail list takes them as a DynamicResource.
            Resources["TimelineDetailTemplate"] = CreateTimelineItemTemplate();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Disposing first stops a repeat OnAppearing from stacking subscriptions.
            warningSubscription?.Dispose();
            pageStatusSubscription?.Dispose();
            // WhenAnyValue emits the current value on subscribe as well as each later change, so
            // the warning header animates in or out as soon as the page appears.
            warningSubscription = vm.WhenAnyValue(x => x.ShowNotificationWarning)
                                                     .Subscribe(async show =>
                                                     {
                                                         if (show)
                                                         {
                                                             await AnimationIn();
                                                         }
                                                         else
                                                         {
                                                             await AnimationOut();
                                                         }
                                                     });

            pageStatusSubscription = vm.WhenAnyValue(x => x.PageStatus)
                                                     .Subscribe(async status =>
                                                     {
                                                         // Only ShowWelcome and ShowBody play an animation;
                                                         // any other status is ignored.
                                                         switch (status)
                                                         {
                                                             case PageStatus.ShowWelcome:
                                                                 await ShowWelcomeAnimation();
                                                                 break;

                                                             case PageStatus.ShowBody:
                                                                 await ShowBodyAnimation();
                                                                 break;
                                                         }
                                                     });
        }

        private void Handle_LayoutChanged(object sender, EventArgs e)
        {
            var statusHeader = sender as StackLayout;
            // Counts the whole vertical space the header takes: for example, height 40, margins 8
            // and 8, padding 4 and 4 give 64.
            statusHeaderHeight = statusHeader.Height +
                                    statusHeader.Margin.Top +
                                    statusHeader.Margin.Bottom +
                                    statusHeader.Padding.Top +
                                    statusHeader.Padding.Bottom;
        }

        private void Handle_Scrolled(object sender, ScrolledEventArgs e)
        {
            if (vm == null)
            {
                return;
            }

            if (vm.List == null)
            {
                return;
            }

            // The button is toggled only while the first item is "In progress"; otherwise its
            // visibility is left as it was.
            if (vm.List.Count <= 0 || vm.List[0].Status != "In progress")
            {
                return;
            }

            var fabOffset = 0.0;

            // Example: userHeader 100 with margins 10 and 10 plus statusHeaderHeight 64 gives 184;
            // adding 16 makes 200, and a shown notification header of 50 with margins 5 and 5 adds
            // 66, so the button appears once ScrollY passes 266.
            var itemInProgressHeight = userHeader.Height +
                                        userHeader.Margin.Top +
                                        userHeader.Margin.Bottom +
                                        statusHeaderHeight;

            if (vm.ShowNotificationWarning)
            {
                var notificationHeight = notificationHeader.Height +
                   notificationHeader.Margin.Top +
                   notificationHeader.Margin.Bottom + 6;

                fabOffset += notificationHeight;
            }

            fabOffset += itemInProgressHeight + 16;

            fab.IsVisible = e.ScrollY > fabOffset;
        }

        private async void ExpandItem(object sender, EventArgs e)
        {
            // The tapped button's BindingContext is the item, and vm.ExpandedItem tracks the
            // single expanded one.
            var button = sender as AccessibleButton;
            var item = button.BindingContext as EvaluationItemViewModel;

            if (vm.ExpandedItem != null)
            {
                // Waits 200 ms before collapsing the previously expanded item.
                await Task.Delay(200);
                vm.ExpandedItem.IsExpanded = false;
            }

            // Tapping the expanded item again collapses it and clears ExpandedItem, and the
            // fade-out runs below; tapping another item expands that one instead.
            if (vm.ExpandedItem?.Id != item.Id)
            {
                item.IsExpanded = true;
                vm.ExpandedItem = item;
            }
            else
            {
                vm.ExpandedItem = null;
            }

            // The detail animations live on the grid two levels above the button, so the button
            // must sit in a Grid nested in a Grid.
            var grid = (button.Parent as Grid).Parent as Grid;

            var fadeIn = grid.Resources["detailsFadeInAnimation"] as FadeInAnimation;
            var fadeOut = grid.Resources["detailsFadeOutAnimation"] as FadeToAnimation;

            if (item.IsExpanded)
            {
                await fadeIn.Begin();
            }
            else
            {
                await fadeOut.Begin();
            }

            // Short pause after the fade before the tapped button is scrolled into view.
            await Task.Delay(100);
            await list.ScrollToAsync(sender as Element, ScrollToPosition.MakeVisible, true);
        }

        private async Task AnimationIn()
        {
            // Waits 250 ms, then runs fade and scale together and finishes when both are done.
            await Task.Delay(250);

            var fade = Resources["notificationHeaderFadeInAnimation"] as FadeToAnimation;
            var scale = Resources["notificationHeaderScaleInAnimation"] as ScaleToAnimation;

            await Task.WhenAll(fade.Begin(), scale.Begin());
        }

        private async Task AnimationOut()
        {
            // Hiding runs fade and scale at once, with no delay.
            var fade = Resources["notificationHeaderFadeOutAnimation"] as FadeToAnimation;
            var scale = Resources["notificationHeaderScaleOutAnimation"] as ScaleToAnimation;

            await Task.WhenAll(fade.Begin(), scale.Begin());
        }

        private async Task ShowHeaderAnimation()
        {
            var animation = Resources["infoHeaderFadeInAnimation"] as FadeInAnimation;

            await animation.Begin();
        }

        private async Task ShowBodyAnimation()
        {
            // Fades the body list in when PageStatus becomes ShowBody.
            var animation = Resources["bodyListFadeInAnimation"] as FadeInAnimation;

            await animation.Begin();
        }

        private async Task ShowWelcomeAnimation()
        {
            // Fades the user header in when PageStatus becomes ShowWelcome.
            var animation = Resources["userHeaderFadeInAnimation"] as FadeInAnimation;

            await animation.Begin();
        }
    }
}
