/*
 * App-wide settings: service and web page URIs, onboarding and biometric flags, and the rating
 * delay in days. Extends INotifyPropertyChanged, so implementations can announce each setting
 * change to bound views.
 */
using System.ComponentModel;

namespace BELBEVIO
{
    public interface IAppSettings : INotifyPropertyChanged
    {
        string BaseApiUri { get; set; }
        string BasePushApiUri { get; set; }
        string CreateAccountUri { get; set; }
        string TermsAndConditionUri { get; set; }
        string ContactUsUri { get; set; }
        string FaqUri { get; set; }
        string BelbevioUri { get; set; }
        string PrivacyPolicyUri { get; set; }
        string WebTimelineFormatUri { get; set; }
        string CreateAccountLogInUri { get; set; }
        bool IsBiometricsEnabled { get; set; }
        bool HasAcceptedDataPrivacy { get; set; }
        bool HasViewedIntro { get; set; }
        int MinimumDaysBeforeAskingForRating { get; set; }
    }
}
