using System;
using System.Windows.Input;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;

namespace BELBEVIO.Intro
{
    /// <summary>
    /// The privacy consent: Terms opens the terms in the browser; Accept records the consent and
    /// goes on to the intro, or to login once the intro was seen.
    /// </summary>
    public class GdprViewModel : ViewModel
    {
        public GdprViewModel(INavigationService navigationService, ICoreServices core, IDeviceService device)
        {
            this.Localize = core.Localize;

            this.Terms = ReactiveCommand.Create(() => device.OpenUri(new Uri(core.AppSettings.TermsAndConditionUri)));
            this.Accept = ReactiveCommand.CreateFromTask(async () =>
            {
                core.AppSettings.HasAcceptedDataPrivacy = true;
                var next = core.AppSettings.HasViewedIntro
                    ? "/NavigationPage/LoginPage"
                    : "/NavigationPage/FeatureListPage";
                await navigationService.Navigate(next);
            });
        }

        public ILocalize Localize { get; }
        public ICommand Terms { get; }
        public ICommand Accept { get; }
    }
}
