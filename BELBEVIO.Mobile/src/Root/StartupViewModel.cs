/*
 * Shows the startup screen for a fixed pause, then chooses the first page: privacy consent, then
 * the intro, then login, otherwise the timeline. OnNavigatedTo runs Navigate, and IsBusy stays
 * true from construction until the target is chosen.
 */
using System;
using System.Threading.Tasks;
using Prism.Autofac;
using Prism.Navigation;
using ReactiveUI;

namespace BELBEVIO.Root
{
    public class StartupViewModel : ViewModel
    {
        readonly INavigationService navigation;
        readonly ICoreServices core;


        public StartupViewModel(ICoreServices core, INavigationService navigationService)
        {
            this.IsBusy = true;
            this.core = core;
            this.navigation = navigationService;
        }


        public ILocalize Localize => this.core.Localize;


        public override async void OnNavigatedTo(INavigationParameters parameters)
            => await this.Navigate();


        public async Task Navigate()
        {
            await Task.Delay(1500);
            var navUri = "../MainPage/NavigationPage/TimelinePage";

            // The checks run in priority order, so an unaccepted privacy notice wins even when the
            // intro is unseen or no user exists.
            if (!this.core.AppSettings.HasAcceptedDataPrivacy)
            {
                navUri = "../GdprPage";
            }
            else if (!this.core.AppSettings.HasViewedIntro)
            {
                navUri = "/NavigationPage/FeatureListPage";
            }
            else if (await this.core.Profile.GetUser() == null || this.core.AppSettings.IsBiometricsEnabled)
            {
                navUri = "/NavigationPage/LoginPage";
            }
            this.IsBusy = false;
            // The short pause after clearing IsBusy comes before the page change.
            await Task.Delay(400);

            await this.navigation.Navigate(navUri);
        }
    }
}
