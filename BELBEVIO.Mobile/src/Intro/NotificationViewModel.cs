using System.Windows.Input;
using BELBEVIO.Device;
using Prism.Navigation;
using ReactiveUI;

namespace BELBEVIO.Intro
{
    /// <summary>
    /// Offers push notifications after sign-in: Request asks for the permission, Later does not;
    /// both go on to the timeline.
    /// </summary>
    public class NotificationViewModel : ViewModel
    {
        const string TimelineUri = "../MainPage/NavigationPage/TimelinePage";

        public NotificationViewModel(INavigationService navigationService, ICoreServices core, INotifications notifications)
        {
            this.Localize = core.Localize;

            this.Request = ReactiveCommand.CreateFromTask(async () =>
            {
                await notifications.RequestPermission();
                await navigationService.Navigate(TimelineUri);
            });
            this.Later = navigationService.NavigateCommand(TimelineUri);
        }

        public ILocalize Localize { get; }
        public ICommand Request { get; }
        public ICommand Later { get; }
    }
}
