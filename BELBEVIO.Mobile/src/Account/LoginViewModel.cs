/*
 * View model for a login screen. Reactive commands, gated on the entered credentials and on
 * network status, run authentication through the account service. The returned status then decides
 * whether the app opens, the user is offered a web page to finish an application, or a failure
 * alert is shown. A successful login may offer to turn on biometrics. On later visits, a stored
 * user with biometrics turned on is asked to verify and is taken past the form. PageState moves
 * through Loading, Navigating and Cancelled so the view can show progress, and other commands open
 * configured links, the reset-password modal, or an admin page after repeated taps.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using BELBEVIO.ApiClient;
using BELBEVIO.Data;
using BELBEVIO.Device;
using Prism.AppModel;
using Prism.Navigation;
using Prism.Services;
using ReactiveUI;
using ReactiveUI.Fody.Helpers;
using System.Windows.Input;
using Xamarin.Essentials;

#pragma warning disable SA1600, CA1062, RCS1047

namespace BELBEVIO.Account
{
    public class LoginViewModel : ViewModel
    {
        /// <summary>
        /// Joined to the access token with a space to build the authorization value sent when
        /// fetching the timeline token.
        /// </summary>
        const string AUTH_SCHEME = "Bearer";

        /// <summary>
        /// Counted by EnterAdmin and never reset in this class, so navigation fires only on exactly
        /// the tenth tap, not on later ones.
        /// </summary>
        int adminCount;

        readonly ICoreServices core;
        readonly IDeviceService device;
        readonly IBiometrics biometrics;
        readonly INavigationService navigationService;
        readonly INotifications notifications;
        readonly IAccountService accounts;
        readonly ObservableAsPropertyHelper<bool> networkAvail;

        public LoginViewModel(
            ICoreServices core,
            INavigationService navigationService,
            IBiometrics biometrics,
            IAccountService accounts,
            IPageDialogService pageDialog,
            IDeviceService device,
            INotifications notifications)
        {
            this.core = core;
            this.device = device;
            this.biometrics = biometrics;
            this.navigationService = navigationService;
            this.notifications = notifications;
            this.accounts = accounts;

            // Mirrors network status events into IsNetworkAvailable, which gates ForgotPassword
            // and Login; until the observable emits, the helper holds the default value false.
            this.networkAvail = this.core.Network
                .WhenStatusChanged()
                .ToProperty(this, x => x.IsNetworkAvailable);

            this.ForgotPassword = ReactiveCommand.CreateFromTask(
                _ => navigationService.NavigateModal("ResetPasswordPage"),
                this.WhenAny(x => x.IsNetworkAvailable, x => x.GetValue())
            );

            // Enabled only while Email and Password both contain non-whitespace text and the
            // network is available; for example, Email "a@b" with Password "  " keeps it disabled.
            this.Login = ReactiveCommand.CreateFromTask(
                () => this.LoginAsync(),
                this.WhenAny(
                    x => x.Email,
                    x => x.Password,
                    x => x.IsNetworkAvailable,
                    (email, pass, net) => !string.IsNullOrWhiteSpace(email.GetValue()) &&
                                          !string.IsNullOrWhiteSpace(pass.GetValue()) &&
                                           net.GetValue()
                    )
            );

            this.MoreLinks = ReactiveCommand.CreateFromTask(async () =>
            {
                var action = await pageDialog.DisplayActionSheetAsync(
                    this.Localize["More"],
                    this.Localize["Cancel"],
                    null,
                    this.Localize["HelpCenterFAQs"],
                    this.Localize["PrivacyPolicy"],
                    this.Localize["ContactUs"],
                    this.Localize["VisitBELBEVIOWebsite"]);

                // Stays empty when the user picks Cancel or dismisses the sheet, because no label
                // below matches, so nothing is opened.
                var uri = string.Empty;

                // The action sheet returns the displayed text, so the choice is matched against
                // the same localized labels that were shown.
                if (action == this.Localize["HelpCenterFAQs"])
                    uri = core.AppSettings.FaqUri;
                else if (action == this.Localize["PrivacyPolicy"])
                    uri = core.AppSettings.PrivacyPolicyUri;
                else if (action == this.Localize["ContactUs"])
                    uri = core.AppSettings.ContactUsUri;
                else if (action == this.Localize["VisitBELBEVIOWebsite"])
                    uri = core.AppSettings.BelbevioUri;

                if (!string.IsNullOrWhiteSpace(uri))
                    this.device.OpenUri(new Uri(uri));
            });

            this.ContactUs = this.CreateWeb(this.core.AppSettings.ContactUsUri);

            this.EnterAdmin = ReactiveCommand.CreateFromTask(async () =>
            {
                this.adminCount++;
                if (this.adminCount == 10)
                    await navigationService.Navigate("app:///NavigationPage/AdminPage");
            });
        }

        public bool IsNetworkAvailable => this.networkAvail.Value;

        [Reactive]
        public string Email { get; set; }

        [Reactive]
        public string Password { get; set; }

        [Reactive]
        public LoginPageState PageState { get; private set; }

        public ILocalize Localize => this.core.Localize;

        public ICommand ForgotPassword { get; }
        public ICommand Login { get; }
        public ICommand MoreLinks { get; }
        public ICommand ContactUs { get; }
        public ICommand EnterAdmin { get; }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            await this.OnNavigatedToAsync();
        }

        /// <summary>
        /// Sets Loading first; any exception from authentication, dialogs, the launcher or
        /// navigation is reported through AlertLog and leaves the page Cancelled.
        /// </summary>
        public async Task LoginAsync()
        {
            try
            {
                this.PageState = LoginPageState.Loading;
                var auth = await this.accounts.Authenticate(this.Email, this.Password);
                if (auth.Status == AuthStatus.Ok)
                {
                    // Biometrics are offered before navigating, so IsBiometricsEnabled is saved
                    // before the page is left; DoStartingNav then sets Navigating.
                    await this.TryBiometrics();
                    await this.DoStartingNav();
                }
                else if (auth.Status == AuthStatus.NoReferenceNumber)
                {
                    var goToApp = await this.core.Dialogs.Confirm(
                        this.core.Localize["AppNotSubmitted"],
                        this.core.Localize["CompleteApplication"]
                    );
                    if (goToApp)
                    {
                        // The access token from this non-Ok result is sent as "Bearer <token>" to
                        // obtain a timeline value, which string.Format places into
                        // WebTimelineFormatUri before the launcher opens it.
                        var result = await this.accounts.GetTimelineAccessToken($"{AUTH_SCHEME} {auth.AccessToken}");
                        await Launcher.OpenAsync(new Uri(string.Format(this.core.AppSettings.WebTimelineFormatUri, result)));
                    }
                    // Clearing the password in this branch and the next disables Login until a
                    // password is typed again.
                    this.Password = string.Empty;
                    this.PageState = LoginPageState.Cancelled;
                }
                else
                {
                    // Wgp gets its own message. Every other non-success status
                    // shows the generic login failure.
                    var msg = auth.Status == AuthStatus.Wgp
                        ? "WGPError"
                        : "LoginFailure";

                    await this.core.Dialogs.Alert(this.core.Localize[msg]);
                    this.Password = string.Empty;
                    this.PageState = LoginPageState.Cancelled;
                }
            }
            catch (Exception ex)
            {
                await this.core.AlertLog(ex);
                this.PageState = LoginPageState.Cancelled;
            }
        }

        public async Task OnNavigatedToAsync()
        {
            // Without a stored user, the biometrics flag is switched off and the form is left for
            // manual entry.
            var user = await this.core.Profile.GetUser();
            if (user == null)
            {
                this.core.AppSettings.IsBiometricsEnabled = false;
                return;
            }

            if (!this.core.AppSettings.IsBiometricsEnabled)
                return;

            await Task.Delay(500);

            this.PageState = LoginPageState.Loading;

            var isBiometric = await this.biometrics.Request();
            // A declined or failed verification signs the stored user out, so the user must log in
            // with credentials.
            if (!isBiometric)
            {
                this.PageState = LoginPageState.Cancelled;
                await this.core.Profile.SignOut(SignOutReason.UserLoggingOut);
                return;
            }
            await this.DoStartingNav();
        }

        /// <summary>
        /// The uri is captured when the command is created, so a later change to the setting does
        /// not affect ContactUs.
        /// </summary>
        ICommand CreateWeb(string uri) => ReactiveCommand.Create(() =>
        {
            // A blank setting opens nothing, as in MoreLinks.
            if (!string.IsNullOrWhiteSpace(uri))
                this.device.OpenUri(new Uri(uri));
        });

        async Task DoStartingNav()
        {
            this.PageState = LoginPageState.Navigating;

            // PageState stays Navigating through this two-second pause before the navigation call.
            await Task.Delay(2000);

            var next = "../MainPage/NavigationPage/TimelinePage";
            // On platforms other than Android, a user whose notification permission is not Granted
            // is sent to NotificationPage instead of the timeline.
            if (this.device.RuntimePlatform != RuntimePlatform.Android)
            {
                if (await this.notifications.GetStatus() != NotificationState.Granted)
                    next = "../NotificationPage";
            }

            await this.navigationService.Navigate(next);
        }

        async Task TryBiometrics()
        {
            // Returns without prompting when the device reports no biometrics, leaving
            // IsBiometricsEnabled unchanged.
            var hasBiometrics = await this.biometrics.IsAvailable();
            if (!hasBiometrics)
                return;

            var confirm = await this.core.Dialogs.Confirm(
                this.core.Localize["BiometricsConfirmation"],
                this.core.Localize["Enable"],
                this.core.Localize["MaybeLater"]
            );
            if (!confirm)
                return;

            var result = await this.biometrics.Request();
            // Stores the verification result, so a user who agreed but then failed the prompt is
            // recorded as false.
            this.core.AppSettings.IsBiometricsEnabled = result;
        }
    }
}
