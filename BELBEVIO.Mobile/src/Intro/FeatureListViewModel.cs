/*
 * Runs an intro carousel of four localized feature slides. SelectedIndex is the shared state: Next
 * and Previous step it by one, and two observable helpers turn each new value into left and right
 * arrow visibility. Skip records that the intro was seen and goes to the login page. Request and
 * Later both lead to the timeline page. IntroList is built before the arrow helpers because the
 * right-arrow check reads its Count.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Windows.Input;
using Prism.Navigation;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using BELBEVIO.Device;
using Xamarin.Forms;

namespace BELBEVIO.Intro
{
    public class FeatureListViewModel : ViewModel
    {
        private readonly ObservableAsPropertyHelper<bool> _showLeftArrow;
        private readonly ObservableAsPropertyHelper<bool> _showRightArrow;

        public FeatureListViewModel(INavigationService navigationService, ICoreServices core, INotifications notifications, IDialogs dialogs)
        {
            Localize = core.Localize;
            
            // List order fixes what each SelectedIndex means, from 0 for the application-status
            // slide to 3 for the report slide; only the first two slides get a 16-unit left
            // margin.
            IntroList = new List<ItemViewModel>
            {
                new ItemViewModel
                {
                    Title = Localize["CheckYourApplicationStatus"],
                    Description = Localize["ReachYourGoals"],
                    ImagePath = "graduationGraphic",
                    ImageScale = .8,
                    Margin = new Thickness(16,0,0,0)
                },
                new ItemViewModel
                {
                    Title = Localize["Notifications"],
                    Description = Localize["NotificationMessage"],
                    ImagePath = "notificationGraphic",
                    ImageScale = .9,
                    Margin = new Thickness(16,0,0,0)
                },
                new ItemViewModel
                {
                    Title = Localize["DontMissAStep"],
                    Description = Localize["DontMissAStepMessage"],
                    ImagePath = "clockGraphic",
                    ImageScale = 1,
                    Margin = new Thickness(0,0,0,0)
                },
                new ItemViewModel
                {
                    Title = Localize["AccessYourReport"],
                    Description = Localize["AccessYourReportMessage"],
                    ImagePath = "reportGraphic",
                    ImageScale = .9,
                    Margin = new Thickness(0,0,0,0)
                },
            };

            // Neither command limits SelectedIndex, so keeping it within 0 to IntroList.Count - 1
            // depends on when the commands are invoked.
            Next = ReactiveCommand.Create(() => SelectedIndex++);
            Previous = ReactiveCommand.Create(() => SelectedIndex--);
            Skip = ReactiveCommand.CreateFromTask(async () =>
            {
                // Record preference
                core.AppSettings.HasViewedIntro = true;
                // The flag is set before the await, so it is stored even if navigation does not
                // complete.
                await navigationService.Navigate("../LoginPage");
            });
            // Index 0 hides the left arrow; indexes 1 to 3 show it.
            _showLeftArrow = this
                .WhenAnyValue(x => x.SelectedIndex)
                .Select(x => x > 0)
                .ToProperty(this, x => x.ShowLeftArrow);

            // With four slides the right arrow is hidden only at index 3.
            _showRightArrow = this
                .WhenAnyValue(x => x.SelectedIndex)
                .Select(x => x != IntroList.Count - 1)
                .ToProperty(this, x => x.ShowRightArrow);

            Request = ReactiveCommand.CreateFromTask(async () => 
            {
                await navigationService.Navigate("../MainPage/NavigationPage/TimelinePage");
            });

            // Built straight from the navigation service with no parameters, targeting the same
            // page as Request.
            Later = navigationService.NavigateCommand("../MainPage/NavigationPage/TimelinePage", null);
        }

        /// <summary>
        /// Fody weaves change notification into this property, which WhenAnyValue needs in order to
        /// see each step.
        /// </summary>
        [Reactive]
        public int SelectedIndex { get; set; }

        public List<ItemViewModel> IntroList { get; set; }
        /// <summary>
        /// Returns the helper's latest value, computed from SelectedIndex.
        /// </summary>
        public bool ShowLeftArrow => _showLeftArrow.Value;
        public bool ShowRightArrow => _showRightArrow.Value;
        public ILocalize Localize { get; }
        public ICommand Next { get; }
        public ICommand Previous { get; }
        public ICommand Skip { get; }
        public ICommand Request { get; }
        public ICommand Later { get; }
    }
}
