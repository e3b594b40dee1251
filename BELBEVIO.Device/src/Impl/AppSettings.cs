/*
 * Holds the app's configurable links and user preferences as change-notifying properties. The
 * constructor fills each link and the rating delay from Constants, and the three flags keep their
 * default of false. DeviceModule creates the single instance through
 * CrossSettings.Current.Bind<AppSettings>(), so the property-change notifications that [Reactive]
 * adds to each setter are what that binding observes.
 */
using ReactiveUI;
using ReactiveUI.Fody.Helpers;

namespace BELBEVIO.Device.Impl
{
    public class AppSettings : ReactiveObject, IAppSettings
    {
        [Reactive] public string BaseApiUri { get; set; }
        [Reactive] public string BasePushApiUri { get; set; }
        [Reactive] public string WebTimelineFormatUri { get; set; }
        [Reactive] public string CreateAccountUri { get; set; }
        [Reactive] public string CreateAccountLogInUri { get; set; }
        [Reactive] public string TermsAndConditionUri { get; set; }
        [Reactive] public string ContactUsUri { get; set; }
        [Reactive] public string FaqUri { get; set; }
        [Reactive] public string BelbevioUri { get; set; }
        [Reactive] public string PrivacyPolicyUri { get; set; }
        [Reactive] public bool IsBiometricsEnabled { get; set; }
        [Reactive] public bool HasAcceptedDataPrivacy { get; set; }
        [Reactive] public bool HasViewedIntro { get; set; }
        /// <summary>
        /// Set in the constructor by parsing the string constant, so "7" becomes 7. A value that is
        /// not a valid integer would make the constructor throw a FormatException.
        /// </summary>
        [Reactive] public int MinimumDaysBeforeAskingForRating { get; set; }

        /// <summary>
        /// Runs before any binding takes place, so these constant values serve as the starting
        /// defaults.
        /// </summary>
        public AppSettings()
        {
            BaseApiUri = Constants.BaseApiUri;
            BasePushApiUri = Constants.BasePushApiUri;
            WebTimelineFormatUri = Constants.WebTimelineUriFormat;
            CreateAccountUri = Constants.CreateAccountUri;
            CreateAccountLogInUri = Constants.CreateAccountLogInUri;
            TermsAndConditionUri = Constants.TermsAndConditionUri;
            ContactUsUri = Constants.ContactUsUri;
            FaqUri = Constants.FaqUri;
            BelbevioUri = Constants.BelbevioUri;
            PrivacyPolicyUri = Constants.PrivacyPolicyUri;
            MinimumDaysBeforeAskingForRating = int.Parse(Constants.MinimumDaysBeforeAskingForReview);
        }
    }
}
