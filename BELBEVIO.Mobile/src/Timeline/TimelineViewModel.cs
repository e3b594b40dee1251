/*
 * Drives the timeline screen. Each navigation to the page greets the user and, until the warning
 * has been dismissed, checks notification permission. A new navigation also loads the evaluation
 * timeline, stepping PageStatus through timed stages. Commands either resolve the permission
 * warning or dismiss it, and toggle which evaluation item is expanded. A static flag keeps a
 * dismissal in force across later instances for the rest of the process. Network availability is
 * mirrored from the core network service as a read-only property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using BELBEVIO.Data;
using BELBEVIO.Device;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using Refit;
using BELBEVIO.Data.Impl;
using Xamarin.Essentials;

namespace BELBEVIO.Timeline
{
    public class TimelineViewModel : ViewModel
    {
        /// <summary>
        /// Static, so once set, OnNavigatedTo on any later instance skips the permission check and
        /// the warning stays hidden.
        /// </summary>
        static bool hasDismissedNotificationWarning;

        readonly INavigationService navigation;
        readonly IEvaluationService evaluationService;
        readonly INotifications notifications;
        readonly ICoreServices core;
        readonly IProfile profile;
        readonly IRate rate;
        /// <summary>
        /// Backs IsNetworkAvailable and follows every WhenStatusChanged emission; until the first
        /// emission it holds false.
        /// </summary>
        readonly ObservableAsPropertyHelper<bool> networkAvail;

        public TimelineViewModel(ICoreServices core, INavigationService navigationService, IEvaluationService evaluationService, INotifications notifications, IProfile profile, IRate rate)
        {
            this.core = core;
            navigation = navigationService;
            this.evaluationService = evaluationService;
            this.notifications = notifications;
            this.profile = profile;
            this.rate = rate;

            OpenSettings = ReactiveCommand.CreateFromTask(async () =>
            {
                var status = await notifications.GetStatus();
                // A re-requestable state asks again and keeps the warning only if the request
                // is refused; a denied state can only be changed from the system settings.
                switch (status)
                {
                    case NotificationState.NotDetermined:
                        var request = await notifications.RequestPermission();
                        // RequestPermission returning true hides the warning; false keeps it
                        // showing.
                        ShowNotificationWarning = !request;
                        break;
                    case NotificationState.Granted:
                        ShowNotificationWarning = false;
                        break;
                    case NotificationState.Denied:
                        // Denied leaves ShowNotificationWarning unchanged, so the warning stays up
                        // after the settings page opens.
                        notifications.OpenSettings();
                        break;
                }
            });
            Dismiss = ReactiveCommand.CreateFromTask(async () =>
            {
                // The status changes to Dismiss first, and the warning is only hidden 400 ms
                // later, so bindings on the status get that time before visibility flips.
                NotificationWarningStatus = NotificationWarningStatus.Dismiss;
                await Task.Delay(400);

                hasDismissedNotificationWarning = true;
                ShowNotificationWarning = false;
            });
            ExpandItem = ReactiveCommand.CreateFromTask<EvaluationItemViewModel>(async item =>
            {
                // With A expanded, tapping B collapses A after 200 ms, then expands B and stores
                // it. Tapping B again collapses it and clears ExpandedItem. The Id comparison, not
                // reference equality, decides which case applies.
                if (ExpandedItem != null)
                {
                    await Task.Delay(200);
                    ExpandedItem.IsExpanded = false;
                }
                if (ExpandedItem?.Id != item.Id)
                {
                    item.IsExpanded = true;
                    ExpandedItem = item;
                }
                else
                {
                    ExpandedItem = null;
                }
            });

            networkAvail = this.core.Network
                .WhenStatusChanged()
                .ToProperty(this, x => x.IsNetworkAvailable);
        }

        public bool IsNetworkAvailable => networkAvail.Value;
        public ILocalize Localize => core.Localize;
        public ICommand OpenSettings { get; }
        public ICommand Dismiss { get; }
        public ICommand ExpandItem { get; }
        [Reactive] public string WelcomeMessage { get; set; }
        [Reactive] public bool ShowNotificationWarning { get; private set; }
        public bool RequestRating { get; }
        [Reactive] public NotificationWarningStatus NotificationWarningStatus { get; private set; }
        [Reactive] public PageStatus PageStatus { get; private set; }
        public EvaluationItemViewModel ExpandedItem { get; set; }
        [Reactive] public List<EvaluationViewModel> List { get; private set; }

        public static int Index;

        /// <summary>
        /// Runs on every navigation to the page, but the timeline loads only for
        /// NavigationMode.New, so returning to the page keeps the existing List.
        /// </summary>
        public async override void OnNavigatedTo(INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);

            var user = await profile.GetUser();
            WelcomeMessage = Localize["Welcome"] + user.FullName();

            if (parameters.GetNavigationMode() == NavigationMode.New)
            {
                await LoadTimeline();
            }

            if (!hasDismissedNotificationWarning)
            {
                var status = await notifications.GetStatus();
                // Any status other than Granted shows the warning, including NotDetermined.
                ShowNotificationWarning = status != NotificationState.Granted;
                if (ShowNotificationWarning)
                {
                    NotificationWarningStatus = NotificationWarningStatus.Show;
                }
            }
        }

        async Task LoadTimeline()
        {
            try
            {
                // Two fixed one-second waits step the page through Loading and ShowWelcome before
                // the service is called.
                PageStatus = PageStatus.Loading;
                await Task.Delay(1000);

                PageStatus = PageStatus.ShowWelcome;

                await Task.Delay(1000);

                var wholeTimeline = await evaluationService.GetTimeline();

                // The most recently updated evaluation's reference number is stored under
                // PushConstants.ActiveRefNumber; an empty timeline leaves the stored value
                // untouched.
                var latestEvaluation = wholeTimeline.OrderByDescending(x => x.DateUpdated).FirstOrDefault();

                if (latestEvaluation != null)
                {
                    await SecureStorage.SetAsync(PushConstants.ActiveRefNumber, latestEvaluation.ReferenceNumber);
                }

                var timeline = wholeTimeline.OrderByDescending(x => x.DateUpdated).Select(eval => new EvaluationViewModel(eval)).ToList();

                // Every evaluation with pending items gets its own command that opens WebPage.
                foreach (var evaluation in timeline.Where(x => x.PendingItems.Any()))
                {
                    evaluation.PendingAction = ReactiveCommand.CreateFromTask(async () =>
                    {
                        await navigation.NavigateAsync("WebPage");
                    });
                }
                // The break limits this to the first Complete evaluation in newest-first order, so
                // only the most recently updated completed one shows the report button.
                foreach (var evaluation in timeline.Where(x => x.Status == "Complete"))
                {
                    evaluation.ShowCompletedButton = true;
                    evaluation.CompletedAction = ReactiveCommand.CreateFromTask(async () =>
                    {
                        await navigation.NavigateAsync("ReportViewerPage");
                    });
                    break;
                }

                // Indices rise in steps of 1000 from the newest: 1000, 2000, 3000 for three
                // evaluations.
                var i = 1000;
                foreach (var evaluation in timeline)
                {
                    evaluation.Index = i;
                    i += 1000;
                }
                List = timeline;
                // Both statuses are set back to back, so observers see ShowBody and then Done.
                PageStatus = PageStatus.ShowBody;
                PageStatus = PageStatus.Done;
                await notifications.RegisterForRemoteNotifications();
            }
            catch (ApiException)
            {
                await core.Dialogs.Alert(Localize["SessionExpired"]).ToTask();
                await profile.SignOut(SignOutReason.TokenExpired);
                await navigation.NavigateAsync("LoginPage");
            }
            catch (Exception e)
            {
                // Any other exception is handed to AlertLog, and the page stays on whatever status
                // it last reached.
                await core.AlertLog(e).ToTask();
            }
        }
    }
}
