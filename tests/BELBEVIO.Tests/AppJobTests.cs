/*
 * Drives the whole app through AppRun, a run of it against the ApiServerFixture server on the
 * host's platform part, and checks the menu, password change, settings, admin tools, sign-out,
 * logging, rating and error paths end to end. Each test starts a run, usually through SignedIn,
 * and waits on view models with Shows and Until. It taps commands only once they are enabled and
 * answers alerts with Answer, which returns the alert text. Platform effects are checked as lines
 * in run.Printed and logger calls as lines of the App Center log file. Static switches and server
 * state are reset in finally blocks or with Restart.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.Settings;
using BELBEVIO.Account;
using BELBEVIO.Admin;
using BELBEVIO.Data;
using BELBEVIO.Data.Impl;
using BELBEVIO.Device.Impl;
using BELBEVIO.Intro;
using BELBEVIO.Logging.AppCenter;
using BELBEVIO.Root;
using BELBEVIO.Timeline;
using BELBEVIO.Host.Platform;
using Plugin.Fingerprint;
using Refit;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BELBEVIO.Tests
{
    /// <summary>
    /// Jobs 13-19 and 22 through the real app on the host's platform part, against the API stand-in.
    /// </summary>
    public class AppJobTests : IClassFixture<ApiServerFixture>
    {
        /// <summary>
        /// PhoneSettings is the line the platform part prints when the app opens the phone's
        /// notification settings.
        /// </summary>
        const string Amelia = "amelia.hart@example.com", AmeliaPassword = "Complete2024";
        const string PhoneSettings = "[phone] opens the app's notification settings";

        /// <summary>
        /// One server shared by the class; tests that change accounts call Restart.
        /// </summary>
        readonly ApiServerFixture server;

        public AppJobTests(ApiServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task MenuOpensLinksAndPagesAndLogsOutAfterConfirming()
        {
            // first is the timeline shown after sign-in, kept so that a later menu tap can be told
            // apart from it by reference.
            var (run, first) = await SignedIn();
            var menu = await Menu(run);
            var settings = run.Resolve<IAppSettings>();
            // Each menu entry is paired with the URI it must print as an opened browser link.
            var links = new[]
            {
                (Item(menu, "ContactUs"), settings.ContactUsUri),
                (Item(menu, "HelpCenterFAQs"), settings.FaqUri),
                (Item(menu, "VisitBELBEVIOWebsite"), settings.BelbevioUri),
                (menu.Privacy, settings.PrivacyPolicyUri),
                (menu.Terms, settings.TermsAndConditionUri)
            };
            foreach (var (link, uri) in links)
            {
                // The menu is opened before each tap, and the wait also requires it to close
                // again, so each link must both open its URI and dismiss the menu.
                await run.Run(() => menu.IsPresented = true);
                await Tap(run, link);
                await run.Until(() => run.Printed.Contains($"[browser] {uri}") && !menu.IsPresented, uri);
            }

            await Tap(run, Item(menu, "Settings"));
            await run.Shows<SettingsViewModel>();
            await Tap(run, Item(menu, "ChangePassword"));
            var update = await run.Shows<UpdatePasswordViewModel>();
            // The password page must be shown modally, as the only page on the modal stack; Cancel
            // then returns to the settings page behind it.
            await run.Until(() => Application.Current.MainPage.Navigation.ModalStack.Count == 1, "modal page");
            await Tap(run, update.Cancel);
            await run.Shows<SettingsViewModel>();
            await Tap(run, Item(menu, "AccountTimeline"));
            // The tap must push a new TimelineViewModel; the reference check against first rejects
            // the one already shown.
            var timeline = await run.Until(() => Top() is TimelineViewModel t && t != first ? t : null, "new timeline");
            await run.Until(() => timeline.PageStatus == PageStatus.Done, "timeline loaded");

            await Tap(run, Item(menu, "Logout"));
            // Declining keeps the user. The wait for the command to be enabled again lets it
            // finish before the stored user is checked.
            Assert.Equal(await run.Localized("LogoutQuestion"), await run.Answer(false));
            await run.Until(() => Item(menu, "Logout").CanExecute(null), "logout done");
            Assert.NotNull(await run.Resolve<IProfile>().GetUser());
            await Tap(run, Item(menu, "Logout"));
            await run.Answer(true);
            await run.Shows<LoginViewModel>();
            // Accepting the second confirmation must clear the stored user and show the login
            // page.
            Assert.Null(await run.Resolve<IProfile>().GetUser());
        }

        [Fact]
        public async Task ChangePasswordAlertsMismatchAndWeakThenShowsTheApiAnswer()
        {
            var (run, _) = await SignedIn();
            await Tap(run, Item(await Menu(run), "ChangePassword"));
            var page = await run.Shows<UpdatePasswordViewModel>();
            // Submit stays disabled while the fields are empty.
            Assert.False(await run.CanExecute(page.Submit));
            try
            {
                // Each case gives current, new and confirm fields and the localized alert
                // expected: mismatched confirmation, weak new password, wrong current password,
                // then success.
                var cases = new[]
                {
                    (AmeliaPassword, "Changed2025", "Changed2026", "PasswordConfirmErrorMessage"),
                    (AmeliaPassword, "weak", "weak", "NewEnteredPasswordInvalid"),
                    ("Wrong2024", "Changed2025", "Changed2025", "UpdatePasswordResult_IncorrectCurrentPassword"),
                    (AmeliaPassword, "Changed2025", "Changed2025", "PasswordUpdated")
                };
                foreach (var (current, next, confirm, message) in cases)
                {
                    await Submit(run, page, current, next, confirm);
                    Assert.Equal(await run.Localized(message), await run.Answer(true));
                }
                // Only the successful case returns to the timeline, and the server must then hold
                // the new password.
                await run.Shows<TimelineViewModel>();
                Assert.Equal("Changed2025", server.State.Accounts.Single(a => a.Email == Amelia).Password);
            }
            finally
            {
                // Restart in finally restores the seeded password even when an assertion fails.
                server.Restart();
            }
        }

        [Fact]
        public async Task SettingsAskOrOpenNotificationsAndToggleBiometricsByFingerAndConfirm()
        {
            // Set before start-up so the settings page reports biometrics as available.
            CrossFingerprint.Current.Available = true;
            var (run, _) = await SignedIn();
            await Tap(run, Item(await Menu(run), "Settings"));
            var page = await run.Shows<SettingsViewModel>();
            var appSettings = run.Resolve<IAppSettings>();
            var enable = await run.Localized("EnableNotifications");
            await run.Until(() => page.NotificationsText == enable && page.IsBiometricsAvailable, "settings captions");

            // While notifications are not allowed, a tap asks for permission. Once it is granted
            // the caption flips, and a second tap opens the phone's settings instead.
            await Tap(run, page.OpenNotifications);
            await run.Until(() => run.Platform.Notifications.IsAsking, "permission prompt");
            await run.Run(() => run.Platform.Notifications.Answer(true));
            var disable = await run.Localized("DisableNotifications");
            await run.Until(() => page.NotificationsText == disable, disable);
            // Nothing printed yet shows that the first tap asked rather than opened settings.
            Assert.DoesNotContain(PhoneSettings, run.Printed);
            await Tap(run, page.OpenNotifications);
            await run.Until(() => run.Printed.Contains(PhoneSettings), "system settings");

            Assert.Equal(await run.Localized("EnableBiometrics"), page.BiometricsText);
            // Enabling biometrics needs a successful fingerprint prompt, after which the setting
            // is stored.
            await Tap(run, page.ToggleBiometrics);
            await run.Until(() => CrossFingerprint.Current.Prompt != null, "fingerprint prompt");
            await run.Run(() => CrossFingerprint.Current.Answer(true));
            var disableBio = await run.Localized("DisableBiometrics");
            await run.Until(() => page.BiometricsText == disableBio && appSettings.IsBiometricsEnabled, disableBio);

            await Tap(run, page.ToggleBiometrics);
            // Disabling asks for confirmation instead of a fingerprint, and declining keeps the
            // setting on.
            Assert.Equal(await run.Localized("ConfirmDisableBiometrics"), await run.Answer(false));
            await run.Until(() => page.ToggleBiometrics.CanExecute(null), "toggle done");
            Assert.True(appSettings.IsBiometricsEnabled);
            await Tap(run, page.ToggleBiometrics);
            await run.Answer(true);
            var enableBio = await run.Localized("EnableBiometrics");
            await run.Until(() => page.BiometricsText == enableBio && !appSettings.IsBiometricsEnabled, enableBio);
        }

        [Fact]
        public async Task AdminFromElevenLogoTapsRunsItsToolsAndExits()
        {
            var (run, _) = await SignedIn();
            var admin = await Admin(run, await Menu(run));
            // The admin page's push channel must equal what the platform's notifications part
            // reports.
            Assert.Equal(await run.Platform.Notifications.GetPushInfo(), await run.Until(() => admin.PnsChannel, "push channel"));

            await run.Run(() =>
            {
                // The three values are stored when UpdateMinimumDays runs, as a fresh Bind of the
                // stored settings shows; the two false flags matter again at Exit.
                admin.MinimumDaysBeforeAskingForReview = 3;
                admin.HasViewedIntro = false;
                admin.HasAcceptedGdpr = false;
            });
            await Tap(run, admin.UpdateMinimumDays);
            Assert.Equal("Minimum number of days set to 3", await run.Answer(true));
            var stored = CrossSettings.Current.Bind<AppSettings>();
            Assert.Equal((3, false, false), (stored.MinimumDaysBeforeAskingForRating, stored.HasViewedIntro, stored.HasAcceptedDataPrivacy));

            try
            {
                // With no sensor the tool alerts instead of prompting. Availability is restored in
                // finally for the rest of this test and for others.
                CrossFingerprint.Current.Available = false;
                await Tap(run, admin.TestBiometrics);
                Assert.Equal("No biometrics device detected", await run.Answer(true));
            }
            finally
            {
                CrossFingerprint.Current.Available = true;
            }
            await Tap(run, admin.TestBiometrics);
            await run.Until(() => CrossFingerprint.Current.Prompt != null, "fingerprint prompt");
            await run.Run(() => CrossFingerprint.Current.Answer(true));
            // The result alert shows the fingerprint answer passed back.
            Assert.Equal("Result: True", await run.Answer(true));

            await Tap(run, admin.TestAlert);
            Assert.Equal("Test alert with some messaging and stuff like that", await run.Answer(true));
            // The confirm tool asks first, then alerts with the chosen value, here the declined
            // False.
            await Tap(run, admin.TestConfirm);
            await run.Answer(false);
            Assert.Equal("Value: False", await run.Answer(true));

            await Tap(run, admin.OpenAppSettings);
            Assert.Contains(PhoneSettings, run.Printed);

            var rate = run.Resolve<IRate>();
            // SetNeverAskAgain blocks rating, and ClearRatingCache must lift the block after its
            // alert.
            rate.SetNeverAskAgain();
            Assert.False(rate.CanRate(null));
            await Tap(run, admin.ClearRatingCache);
            Assert.Equal("This will reset rating/review cache", await run.Answer(true));
            await run.Until(() => rate.CanRate(null), "rating cache cleared");

            await Tap(run, admin.Exit);
            await run.Answer(false);
            // Declining exit keeps the user; the wait lets the command finish before the check.
            await run.Until(() => admin.Exit.CanExecute(null), "exit declined");
            Assert.NotNull(await run.Resolve<IProfile>().GetUser());
            await Tap(run, admin.Exit);
            await run.Answer(true);
            // Start-up follows the consent switch turned off above.
            await run.Shows<StartupViewModel>();
            await run.Shows<GdprViewModel>();
            // Exit must also clear the stored user.
            Assert.Null(await run.Resolve<IProfile>().GetUser());
        }

        [Fact]
        public async Task AdminBaseAddressChangeSignsOutRestartsTheClientAndStartsOver()
        {
            var (run, _) = await SignedIn();
            var admin = await Admin(run, await Menu(run));
            var factory = run.Resolve<ApiClientFactory>();
            var before = factory.Client;

            // A relative address is refused, so the update command stays disabled.
            await run.Run(() => admin.BaseUri = "v2/api");
            Assert.False(await run.CanExecute(admin.UpdateBaseUri));
            const string address = "http://127.0.0.1:9/v2/";
            await run.Run(() => admin.BaseUri = address);
            // Accepting the confirmation signs out, stores the address and rebuilds the client,
            // after which start-up runs again and ends on the login page.
            await Tap(run, admin.UpdateBaseUri);
            await run.Answer(true);
            await run.Shows<StartupViewModel>();

            Assert.Null(await run.Resolve<IProfile>().GetUser());
            Assert.Equal(address, run.Resolve<IAppSettings>().BaseApiUri);
            Assert.NotSame(before, factory.Client);
            // Reads the HttpClient through reflection on the client's property named Client; its
            // BaseAddress must be the new address.
            var http = (HttpClient)factory.Client.GetType().GetProperty("Client").GetValue(factory.Client);
            Assert.Equal(address, http.BaseAddress.ToString());
            await run.Shows<LoginViewModel>();
        }

        [Fact]
        public async Task AnySignOutTurnsBiometricsOffAndCancelsNotifications()
        {
            var (run, _) = await SignedIn();
            var settings = run.Resolve<IAppSettings>();
            // Biometrics is switched on so the sign-out can be seen turning it off.
            await run.Run(() => settings.IsBiometricsEnabled = true);

            // A sign-out for TokenExpired must still turn biometrics off and clear the phone's
            // notifications.
            await run.Run(() => run.Resolve<IProfile>().SignOut(SignOutReason.TokenExpired));

            // The app's own settings object changes only through its own UserEventsTask.
            Assert.False(settings.IsBiometricsEnabled);
            // The printed line records the platform call that removes the app's notifications.
            Assert.Contains("[phone] removes all notifications of the app", run.Printed);
        }

        [Fact]
        public async Task LoggerFollowsTheAppsSignInAndSignOutAndRecordsAlertLogCrashes()
        {
            // Started without a stored user so that the sign-in itself gets logged.
            var run = await AppRun.Start(server.BaseUrl);
            Assert.IsType<AppCenterLogger>(run.Resolve<ILogger>());
            var login = await run.Shows<LoginViewModel>();
            try
            {
                // With no sensor the biometrics offer is skipped and login goes straight to the
                // notifications page; availability is restored in finally.
                CrossFingerprint.Current.Available = false;
                await run.Run(() =>
                {
                    login.Email = Amelia;
                    login.Password = AmeliaPassword;
                });
                await Tap(run, login.Login);
                await run.Shows<NotificationViewModel>();
            }
            finally
            {
                CrossFingerprint.Current.Available = true;
            }
            // Sign-in sets the App Center user id and the Email property, read back from the log
            // file.
            Assert.Contains($"SetUserId {Amelia}", Log());
            Assert.Contains($"SetCustomProperties Email={Amelia}", Log());

            // AlertLog runs on the app's thread and is handed back as a task; the generic-error
            // alert is answered before that task is awaited.
            var alert = await run.Run(() => run.Resolve<ICoreServices>().AlertLog(new InvalidOperationException("boom")).ToTask());
            Assert.Equal(await run.Localized("GenericError"), await run.Answer(true));
            await alert;
            // The exception is recorded as a tracked error with its type and message.
            Assert.Contains("TrackError InvalidOperationException: boom", Log());

            await run.Run(() => run.Resolve<IProfile>().SignOut());
            // Signing out must blank the Email property, as the last log line.
            Assert.Equal("SetCustomProperties Email=", Log().Last());
        }

        [Fact]
        public async Task RatingAsksOnlyWhenDueRemembersTheAnswerAndForgetsOnClear()
        {
            var run = await AppRun.Start(server.BaseUrl);
            await run.Shows<LoginViewModel>();
            var rate = run.Resolve<IRate>();

            // A fresh run may ask; accepting the prompt prints the store's rating prompt.
            Assert.True(rate.CanRate(null));
            var ask = await run.Run(() => rate.AskForRating());
            Assert.Equal(await run.Localized("RateAppQuestion"), await run.Answer(true));
            await ask;
            Assert.Contains("[store] rating prompt", run.Printed);

            // Asked just now: not due for MinimumDaysBeforeAskingForRating days.
            Assert.False(rate.CanRate(null));
            // Run returns the inner task, so both awaits are needed, and no popup may be left
            // open.
            await await run.Run(() => rate.AskForRating());
            Assert.Equal(0, await run.Run(() => PopupNavigation.Instance.PopupStack.Count));

            // With zero days it is due again. Declining also stops later asking, and ClearCache
            // resets that.
            await run.Run(() => run.Resolve<IAppSettings>().MinimumDaysBeforeAskingForRating = 0);
            Assert.True(rate.CanRate(null));
            ask = await run.Run(() => rate.AskForRating());
            await run.Answer(false);
            await ask;
            Assert.False(rate.CanRate(null));

            rate.ClearCache();
            Assert.True(rate.CanRate(null));
        }

        [Fact]
        public async Task NotificationsFeedGivesOnlyThoseNewerThanTheGivenTime()
        {
            var (run, _) = await SignedIn();

            // Only notifications after the given UTC time come back, which is one for this
            // account.
            var feed = await run.Resolve<IEvaluationService>().GetNotifications(new DateTime(2025, 5, 14, 14, 30, 0, DateTimeKind.Utc));

            var only = Assert.Single(feed);
            Assert.Equal(("Documents needed", "We are still waiting for documents from Universidad de Chile."), (only.Title, only.Message));
        }

        [Fact]
        public async Task LostSessionNoNetworkAndNoSensorEndInAlertsOrDisabledCommands()
        {
            var (run, timeline) = await SignedIn();
            var menu = await Menu(run);
            // Restart invalidates this run's tokens, so later API calls from the app fail.
            server.Restart();

            // An API error in a service call (the web timeline token, refused and not refreshable)
            // goes through AlertLog: the crash is recorded and the generic error shown.
            await Tap(run, timeline.List.First(e => e.PendingAction != null).PendingAction);
            // The web page opens first; the failing token call then raises the alert.
            await run.Shows<WebViewModel>();
            Assert.Equal(await run.Localized("GenericError"), await run.Answer(true));
            Assert.Contains(Log(), line => line.StartsWith("TrackError ApiException"));
            // Called directly, the service passes ApiException to its caller.
            await Assert.ThrowsAsync<ApiException>(() => run.Resolve<IEvaluationService>().GetNotifications(DateTime.UtcNow));

            await Tap(run, Item(menu, "ChangePassword"));
            var page = await run.Shows<UpdatePasswordViewModel>();
            await run.Run(() =>
            {
                page.CurrentPassword = AmeliaPassword;
                page.NewPassword = page.ConfirmNewPassword = "Changed2025";
            });
            try
            {
                // Offline, the submit command disables itself; Connectivity is switched back in
                // finally.
                Connectivity.Switch(false);
                await run.Until(() => !((ICommand)page.Submit).CanExecute(null), "submit disabled offline");
            }
            finally
            {
                Connectivity.Switch(true);
            }
            // Back online, the submit reaches the API with the dead session and shows the
            // unknown-result message.
            await Tap(run, page.Submit);
            Assert.Equal(await run.Localized("UpdatePasswordResult_Unknown"), await run.Answer(true));
            await Tap(run, page.Cancel);

            try
            {
                // With no sensor the toggle must stay disabled once the captions have loaded.
                CrossFingerprint.Current.Available = false;
                await Tap(run, Item(menu, "Settings"));
                var settings = await run.Shows<SettingsViewModel>();
                await run.Until(() => settings.BiometricsText != null, "settings captions");
                Assert.False(await run.CanExecute(settings.ToggleBiometrics));
            }
            finally
            {
                CrossFingerprint.Current.Available = true;
            }
        }

        /// <summary>
        /// Amelia signed in, on the loaded timeline.
        /// </summary>
        async Task<(AppRun, TimelineViewModel)> SignedIn()
        {
            // Start-up with stored credentials signs in; Timeline waits for the loaded timeline.
            var run = await AppRun.Start(server.BaseUrl, email: Amelia, password: AmeliaPassword);
            return (run, await run.Timeline());
        }

        static Task<MainViewModel> Menu(AppRun run)
            => run.Until(() => Screen.ShownPages().OfType<MainPage>().FirstOrDefault()?.BindingContext as MainViewModel, "menu");

        static ICommand Item(MainViewModel menu, string key)
            => menu.Items.Single(i => i.Title == menu.Localize[key]).Action;

        /// <summary>
        /// Binding context of the last shown page, the top of navigation, or null when none is
        /// shown.
        /// </summary>
        static object Top() => Screen.ShownPages().LastOrDefault()?.BindingContext;

        /// <summary>
        /// Taps like the page: only once the command is enabled.
        /// </summary>
        static async Task Tap(AppRun run, ICommand command)
        {
            // Waiting for CanExecute lets an async command finish its previous run before the next
            // tap.
            await run.Until(() => command.CanExecute(null), "command enabled");
            await run.Execute(command);
        }

        /// <summary>
        /// The menu logo tapped: ten taps stay on the menu, the eleventh opens Admin.
        /// </summary>
        static async Task<AdminViewModel> Admin(AppRun run, MainViewModel menu)
        {
            for (var i = 0; i < 10; i++)
                await Tap(run, menu.EnterAdmin);
            // Waiting for EnterAdmin to be enabled again lets the tenth tap finish before the top
            // page is checked.
            await run.Until(() => menu.EnterAdmin.CanExecute(null), "taps done");
            Assert.IsType<TimelineViewModel>(await run.Run(Top));
            await Tap(run, menu.EnterAdmin);
            return await run.Shows<AdminViewModel>();
        }

        static async Task Submit(AppRun run, UpdatePasswordViewModel page, string current, string next, string confirm)
        {
            // All three fields are set in one Run on the app's thread; Tap then waits until
            // validation enables Submit.
            await run.Run(() =>
            {
                page.CurrentPassword = current;
                page.NewPassword = next;
                page.ConfirmNewPassword = confirm;
            });
            await Tap(run, page.Submit);
        }

        /// <summary>
        /// Reads the App Center log file, whose lines hold logger calls such as SetUserId or
        /// TrackError.
        /// </summary>
        static string[] Log() => File.ReadAllLines(Microsoft.AppCenter.AppCenter.LogPath);
    }
}
