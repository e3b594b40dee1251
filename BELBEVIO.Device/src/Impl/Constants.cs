/*
 * Holds the compile-time defaults that AppSettings copies into its properties when it is
 * constructed. BaseApiUri and BasePushApiUri hold the same value.
 */
namespace BELBEVIO.Device.Impl
{
    public static class Constants
    {
        public const string BaseApiUri = "https://api.credentials.example/v1";
        public const string BasePushApiUri = "https://api.credentials.example/v1";
        /// <summary>
        /// Contains a single {0} placeholder for a token, so it is a format string and not a
        /// finished link.
        /// </summary>
        public const string WebTimelineUriFormat = "https://applications.credentials.example/createaccount/mobileauthenticate?token={0}";
        public const string BelbevioUri = "https://www.credentials.example/";
        public const string CreateAccountUri = "https://applications.credentials.example/createaccount/";
        public const string TermsAndConditionUri = "https://www.credentials.example/terms-and-conditions/";
        public const string ContactUsUri = "https://www.credentials.example/contact-us/";
        public const string PrivacyPolicyUri = "https://www.credentials.example/privacy-policy/";
        public const string FaqUri = "https://www.credentials.example/help/";
        /// <summary>
        /// Stored as a string and turned into a number by int.Parse in AppSettings, so it must stay
        /// a valid integer text or that constructor throws.
        /// </summary>
        public const string MinimumDaysBeforeAskingForReview = "7";
        public const string CreateAccountLogInUri = "https://applications.credentials.example/createaccount/login/login";
    }
}
