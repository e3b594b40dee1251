/*
 * Runs the app's account screens end to end: each test starts a fresh app through AppRun against
 * the API server shared by the class fixture, waits for a view model to be shown, drives its
 * commands and fields, and checks localized alerts, printed browser and store lines, the server's
 * mail and controls in the page tree. The server, the fingerprint sensor and the network switch
 * are shared by every test, so tests that change the password or the network restore them in
 * finally, and a server restart is how a test ends a signed-in session. Small helpers open the
 * reset page, sign in, tap expand buttons and walk the logical tree.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BELBEVIO.Account;
using BELBEVIO.Admin;
using BELBEVIO.Controls;
using BELBEVIO.Device;
using BELBEVIO.Dialogs;
using BELBEVIO.Host.Platform;
using BELBEVIO.Intro;
using BELBEVIO.Root;
using BELBEVIO.Timeline;
using Plugin.Fingerprint;
using Xamanimation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace BELBEVIO.Tests
{
    /// <summary>
    /// Jobs 5 to 12: from the login page's sign-in paths and links, through password reset and the
    /// notification prompt, to the timeline, the web timeline and the report.
    /// </summary>
    public class AccountJobTests : IClassFixture<ApiServerFixture>
    {
        /// <summary>
        /// Account the server knows and every sign-in here uses; its timeline, security question
        /// and reset mail are what the tests below check.
        /// </summary>
        const string Amelia = "amelia.hart@example.com";
        const string AmeliaPassword = "Complete2024";
        static readonly DateTime AmeliaBorn = new DateTime(1988, 4, 12);

        /// <summary>
        /// Set to 1 by the first constructor only; xUnit builds a new instance for every test, so
        /// the static flag limits the wait below to one per test process, and only when an app is
        /// already running.
        /// </summary>
        static int settled;

        /// <summary>
        /// One fixture instance serves the whole class, so server state changed by one test is seen
        /// by the next unless it is restored.
        /// </summary>
        readonly ApiServerFixture server;

        public AccountJobTests(ApiServerFixture server)
        {
            this.server = server;
            // Apps of earlier test classes keep running on the shared loop: let their delayed
            // loads, alerts and navigation fire before the first run of this class.
            if (Interlocked.Exchange(ref settled, 1) == 0 && Application.Current != null)
                Thread.Sleep(6000);
        }

        [Fact]
        public async Task BiometricSignInOpensTheTimelineOrSignsOut()
        {
            // Captured once and used for both app runs below; Prompt is polled until the app asks,
            // and Answer settles it.
            var sensor = CrossFingerprint.Current;
            var run = await AppRun.Start(server.BaseUrl, email: Amelia, password: AmeliaPassword, biometrics: true, platform: "Android");
            await run.Shows<LoginViewModel>();
            await run.Until(() => sensor.Prompt, "fingerprint prompt");
            Assert.Equal(await run.Localized("BiometricRequestReason"), sensor.Prompt.Reason);
            sensor.Answer(true);
            await run.Timeline();

            // Same stored credentials again, but refusing the fingerprint must cancel the sign-in
            // and clear the stored user.
            run = await AppRun.Start(server.BaseUrl, email: Amelia, password: AmeliaPassword, biometrics: true, platform: "Android");
            var login = await run.Shows<LoginViewModel>();
            await run.Until(() => sensor.Prompt, "fingerprint prompt");
            sensor.Answer(false);
            await run.Until(() => login.PageState == LoginPageState.Cancelled, "sign-in cancelled");
            var profile = run.Resolve<IProfile>();
            // Polls up to 100 times with 50 ms waits, about 5 seconds, because the user may still
            // be stored when the cancelled state appears; the assert after it fails if it never
            // clears.
            for (var i = 0; i < 100 && await profile.GetUser() != null; i++)
                await Task.Delay(50);
            Assert.Null(await profile.GetUser());
            await run.Run(() => login.Email = Amelia);
            // With only the email filled in, Login stays disabled; both fields are needed before
            // it can run.
            Assert.False(await run.CanExecute(login.Login));
            await run.Run(() => login.Password = AmeliaPassword);
            Assert.True(await run.CanExecute(login.Login));
            // Still on the login page: the cancelled sign-in did not navigate away.
            Assert.IsType<LoginViewModel>(await run.Run(() => Screen.ShownPages().Last().BindingContext));
        }

        [Fact]
        public async Task LoginLinksOpenTheirAddressesAndTenLogoTapsOpenAdmin()
        {
            var run = await AppRun.Start(server.BaseUrl);
            var login = await run.Shows<LoginViewModel>();
            var settings = run.Resolve<IAppSettings>();
            // Each sheet label key paired with the settings address it must open; the sheet is
            // reopened for each pair, and its buttons must list all four labels in this order.
            var links = new[] { ("HelpCenterFAQs", settings.FaqUri), ("PrivacyPolicy", settings.PrivacyPolicyUri), ("ContactUs", settings.ContactUsUri), ("VisitBELBEVIOWebsite", settings.BelbevioUri) };
            foreach (var (key, uri) in links)
            {
                await run.Execute(login.MoreLinks);
                var sheet = await run.Until(() => Screen.ActionSheet, "action sheet");
                Assert.Equal(await run.Localized("More"), sheet.Title);
                Assert.Equal(await Task.WhenAll(links.Select(l => run.Localized(l.Item1))), sheet.Buttons);
                var choice = await run.Localized(key);
                await run.Run(() => Screen.AnswerActionSheet(choice));
                // The opened address is seen only through the line the run prints for the browser.
                await run.Until(() => run.Printed.Contains($"[browser] {uri}"), uri);
            }

            // Nine taps on the logo leave the login page on top; the tenth opens the admin page.
            for (var tap = 1; tap < 10; tap++)
                await run.Execute(login.EnterAdmin);
            Assert.Same(login, await run.Run(() => Screen.ShownPages().Last().BindingContext));
            await run.Execute(login.EnterAdmin);
            await run.Shows<AdminViewModel>();
        }

        [Fact]
        public async Task ForgotPasswordNeedsValidDetailsAndOffersEmailOrQuestion()
        {
            // The server writes each sent mail to this writer, which the test reads under a lock
            // on the same object.
            var mail = new StringWriter();
            server.State.Mail = mail;
            var run = await AppRun.Start(server.BaseUrl);
            // The address lacks the domain ending, so ResetEmail must stay disabled even with a
            // date of birth; the next step shows that a valid address with no date keeps
            // ResetQuestions disabled.
            var reset = await OpenReset(run, "amelia.hart@example", AmeliaBorn);
            Assert.False(await run.CanExecute(reset.ResetEmail));
            await run.Run(() => (reset.Email, reset.DateOfBirth) = (Amelia, null));
            Assert.False(await run.CanExecute(reset.ResetQuestions));

            await run.Run(() => (reset.Email, reset.DateOfBirth) = ("nobody@example.com", AmeliaBorn));
            await run.Execute(reset.ResetEmail);
            // Answer(true) accepts the alert on screen and returns its text; an unknown account
            // leaves the same reset page on top.
            Assert.Equal(await run.Localized("ForgotPasswordResponse_UnknownAccount"), await run.Answer(true));
            Assert.Same(reset, await run.Shows<ResetPasswordViewModel>());

            await run.Run(() => reset.Email = Amelia);
            await run.Execute(reset.ResetEmail);
            Assert.Equal(await run.Localized("ResetPasswordEmailInstructions"), await run.Answer(true));
            // A known account gets the instructions alert, a return to login and a mail addressed
            // to it.
            await run.Shows<LoginViewModel>();
            lock (mail)
                Assert.Contains($"[mail] To: {Amelia}", mail.ToString());

            // Reopened from login, since the email reset left that page.
            reset = await OpenReset(run, Amelia, AmeliaBorn);
            await run.Execute(reset.ResetQuestions);
            await run.Shows<ResetQuestionViewModel>();
        }

        [Fact]
        public async Task ResetBySecurityQuestionChecksAnswerAndNewPassword()
        {
            try
            {
                var run = await AppRun.Start(server.BaseUrl, platform: "Android");
                var reset = await OpenReset(run, Amelia, AmeliaBorn);
                await run.Execute(reset.ResetQuestions);
                var question = await run.Shows<ResetQuestionViewModel>();
                // The question text comes from the server's data for this account.
                Assert.Equal("What was the name of your first pet?", question.SecretQuestion);
                Assert.False(await run.CanExecute(question.Submit));

                await run.Run(() => question.Answer = "Rex");
                // Wrong answer: a failure alert, and Answered stays false, so the answer can be
                // tried again.
                await Submit(run, question);
                Assert.Equal(await run.Localized("PasswordQuestionFailedMessage"), await run.Answer(true));
                Assert.False(question.Answered);

                await run.Run(() => question.Answer = "biscuit");
                await Submit(run, question);
                // Only a right answer switches the page to its new-password state, retitled as
                // checked below.
                await run.Until(() => question.Answered && question.PageState == QuestionPageState.Result, "new-password fields");
                Assert.Equal(await run.Localized("NewPassword"), question.Title);

                // Tried in this order: a mismatched confirmation and a weak password are refused
                // with their alerts and the fields stay for the next try; only the last pair
                // changes the password.
                var alerts = new[] { ("Fresh2025x", "Fresh2025y", "PasswordConfirmErrorMessage"), ("weakpass", "weakpass", "NewEnteredPasswordInvalid"), ("Fresh2025x", "Fresh2025x", "PasswordUpdateSuccess") };
                foreach (var (password, confirm, key) in alerts)
                {
                    await run.Run(() => (question.Password, question.Confirm) = (password, confirm));
                    await Submit(run, question);
                    Assert.Equal(await run.Localized(key), await run.Answer(true));
                }

                // Signing in with the new password proves the server stored it; the alert that
                // follows is declined.
                await SignIn(run, Amelia, "Fresh2025x");
                await run.Answer(false);
                await run.Timeline();
            }
            finally
            {
                // Other tests sign in with the original password, so the server is restarted even
                // when an assertion fails.
                server.Restart();
            }
        }

        [Fact]
        public async Task NotificationPromptAsksOrWaitsThenOpensTheTimeline()
        {
            var run = await AppRun.Start(server.BaseUrl);
            // Fingerprint is reported unavailable before sign-in, so the notification prompt is
            // the next page.
            CrossFingerprint.Current.Available = false;
            await SignIn(run, Amelia, AmeliaPassword);
            var prompt = await run.Shows<NotificationViewModel>();
            await run.Execute(prompt.Request);
            // Request must hand over to the phone's own permission prompt; answering it yes lets
            // the timeline open.
            await run.Until(() => run.Platform.Notifications.IsAsking, "phone's permission prompt");
            run.Platform.Notifications.Answer(true);
            await run.Timeline();

            run = await AppRun.Start(server.BaseUrl);
            CrossFingerprint.Current.Available = false;
            await SignIn(run, Amelia, AmeliaPassword);
            // Later skips the phone's prompt entirely, so the permission stays undecided.
            await run.Execute((await run.Shows<NotificationViewModel>()).Later);
            await run.Timeline();
            Assert.Equal(NotificationState.NotDetermined, run.Platform.Notifications.State);
        }

        [Fact]
        public async Task TimelineShowsEvaluationsWarningAndEndsExpiredSession()
        {
            var run = await AppRun.Start(server.BaseUrl, email: Amelia, password: AmeliaPassword);
            var timeline = await run.Timeline();
            // The localized greeting and the full name are joined with no separator between them.
            Assert.Equal(await run.Localized("Welcome") + "Amelia Hart", timeline.WelcomeMessage);
            // Two evaluations, the pending one first; the completed one has no pending items and
            // only it shows the completed button.
            Assert.Equal(new[] { "BV-2025-221907", "BV-2024-104518" }, timeline.List.Select(e => e.ReferenceNumber));
            var (pending, complete) = (timeline.List[0], timeline.List[1]);
            Assert.Equal(new[] { "Waiting for documents", "Evaluation in progress" }, pending.PendingItems.Select(i => i.Title));
            Assert.Equal(new[] { "Application submitted", "Payment completed" }, pending.CompletedItems.Select(i => i.Title));
            Assert.True(pending.PendingAction != null && !pending.ShowCompletedButton);
            Assert.True(complete.CompletedAction != null && complete.ShowCompletedButton && complete.PendingAction == null && complete.PendingItems.Length == 0);
            var documents = complete.CompletedItems[2];
            Assert.Equal(new[] { "Università di Bologna", "Università di Bologna", "Liceo Scientifico \"Galvani\" & Istituto Tecnico" }, documents.ItemDetails.Select(d => d.Title));
            Assert.Equal(("Laurea in Ingegneria Informatica, 2011", "Accepted"), (documents.ItemDetails[0].Details, documents.ItemDetails[0].Status));
            // IsFirstInTitle is false for a detail whose title repeats the one before it: the two
            // details from the same school give true then false, the next school gives true.
            Assert.Equal(new[] { true, false, true }, documents.ItemDetails.Select(d => d.IsFirstInTitle));
            Assert.Equal("Magíster en Economía, 2015", pending.PendingItems[0].ItemDetails[1].Details);

            // Expanding one item collapses the one open before; tapping the open item again
            // collapses it and clears ExpandedItem. The button text is "-" while open and "+"
            // while closed.
            await Expand(run, documents);
            await run.Until(() => documents.IsExpanded && documents.ButtonText == "-", "documents expanded");
            await Expand(run, pending.PendingItems[0]);
            await run.Until(() => pending.PendingItems[0].IsExpanded && !documents.IsExpanded && documents.ButtonText == "+", "only the other expanded");
            await Expand(run, pending.PendingItems[0]);
            await run.Until(() => !pending.PendingItems[0].IsExpanded && timeline.ExpandedItem == null, "all collapsed");

            // The warning shows while notifications are off; OpenSettings leads to the phone's
            // prompt, and enabling there hides it.
            await run.Until(() => timeline.ShowNotificationWarning && timeline.NotificationWarningStatus == NotificationWarningStatus.Show, "notification warning");
            await run.Execute(timeline.OpenSettings);
            await run.Until(() => run.Platform.Notifications.IsAsking, "phone's permission prompt");
            run.Platform.Notifications.Answer(true);
            await run.Until(() => !timeline.ShowNotificationWarning, "warning hidden once enabled");

            run = await AppRun.Start(server.BaseUrl, email: Amelia, password: AmeliaPassword);
            timeline = await run.Timeline();
            await run.Until(() => timeline.ShowNotificationWarning, "notification warning");
            // The page appears again after the web timeline and still animates each change once.
            await run.Execute(timeline.List[0].PendingAction);
            await run.Shows<WebViewModel>();
            await run.Run(() => Application.Current.MainPage.SendBackButtonPressed());
            await run.Shows<TimelineViewModel>();
            // The fade-out resource is swapped for a counting copy with the same target; the page
            // must look the animation up by this key when dismissing, or Runs would stay 0.
            var fadeOut = await run.Run(() =>
            {
                var resources = Screen.ShownPages().OfType<TimelinePage>().Single().Resources;
                var fade = new CountedFade { Target = ((FadeToAnimation)resources["notificationHeaderFadeOutAnimation"]).Target };
                resources["notificationHeaderFadeOutAnimation"] = fade;
                return fade;
            });
            await run.Execute(timeline.Dismiss);
            Assert.Equal(NotificationWarningStatus.Dismiss, timeline.NotificationWarningStatus);
            await run.Until(() => !timeline.ShowNotificationWarning, "warning dismissed");
            // Exactly one run even though the page appeared twice.
            Assert.Equal(1, fadeOut.Runs);

            // Restarting the server ends the session, so the first menu item's action meets the
            // session-expired alert, then comes login with a cleared user.
            server.Restart();
            var menu = await run.Until(() => Screen.ShownPages().Select(p => p.BindingContext).OfType<MainViewModel>().FirstOrDefault(), "menu");
            await run.Execute(menu.Items[0].Action);
            Assert.Equal(await run.Localized("SessionExpired"), await run.Answer(true));
            await run.Shows<LoginViewModel>();
            Assert.Null(await run.Resolve<IProfile>().GetUser());
        }

        [Fact]
        public async Task PendingEvaluationOpensTheWebTimelineWithItsToken()
        {
            var run = await AppRun.Start(server.BaseUrl, email: Amelia, password: AmeliaPassword);
            var timeline = await run.Timeline();
            await run.Execute(timeline.List[0].PendingAction);
            var web = await run.Shows<WebViewModel>();
            // Until waits for the address to be set and returns it.
            var uri = await run.Until(() => web.Uri, "web timeline address");
            var format = run.Resolve<IAppSettings>().WebTimelineFormatUri;
            // Regex.Escape escapes "{" but not "}", so the placeholder reads \{0} after escaping
            // and is swapped for a token of one or more characters without space, slash, ? or &; a
            // format ending in /t/{0} thus matches /t/abc123 but not /t/abc/x or an empty token.
            Assert.Matches("^" + Regex.Escape(format).Replace(@"\{0}", @"[^\s/?&]+") + "$", uri);
            var page = await run.Run(() => Screen.ShownPages().Last(p => p.BindingContext == web));
            // The page's single WebView must load that same address.
            Assert.Equal(uri, await run.Run(() => (Descendants(page).OfType<WebView>().Single().Source as UrlWebViewSource)?.Url));
        }

        [Fact]
        public async Task CompletedEvaluationShowsTheReportThenAsksForRating()
        {
            var run = await AppRun.Start(server.BaseUrl, email: Amelia, password: AmeliaPassword);
            var timeline = await run.Timeline();
            await run.Execute(timeline.List[1].CompletedAction);
            var report = await run.Shows<ReportViewerViewModel>();
            // Html holds the report once the page is Done; the page's WebView must show exactly
            // that HTML.
            await run.Until(() => report.PageState == ReportPageState.Done, "report shown");
            Assert.Contains("Reference number: BV-2024-104518", report.Html);
            var page = await run.Run(() => Screen.ShownPages().Last(p => p.BindingContext == report));
            Assert.Equal(report.Html, await run.Run(() => (Descendants(page).OfType<WebView>().Single().Source as HtmlWebViewSource)?.Html));
            // After the report the app asks for a rating; accepting prints the store prompt line.
            Assert.Equal(await run.Localized("RateAppQuestion"), await run.Answer(true));
            await run.Until(() => run.Printed.Contains("[store] rating prompt"), "store rating prompt");
        }

        [Fact]
        public async Task NoNetworkDisablesSignInAndResetAndACancelledSheetOpensNothing()
        {
            try
            {
                var run = await AppRun.Start(server.BaseUrl);
                var login = await run.Shows<LoginViewModel>();
                await run.Execute(login.MoreLinks);
                var sheet = await run.Until(() => Screen.ActionSheet, "action sheet");
                // Cancelling the sheet must open nothing; MoreLinks becoming runnable again marks
                // the sheet as closed.
                await run.Run(() => Screen.AnswerActionSheet(sheet.Cancel));
                await run.Until(() => login.MoreLinks.CanExecute(null), "sheet closed");
                Assert.DoesNotContain("[browser]", run.Printed);

                // Switching the network off shows the banner on the page on top and disables
                // ForgotPassword; switching it back enables it again.
                Connectivity.Switch(false);
                await run.Until(() => Banner(login), "network banner on login");
                Assert.False(await run.CanExecute(login.ForgotPassword));
                Connectivity.Switch(true);
                await run.Until(() => login.ForgotPassword.CanExecute(null), "forgot password enabled again");

                var reset = await OpenReset(run, Amelia, AmeliaBorn);
                Assert.True(await run.CanExecute(reset.ResetEmail));
                // On the reset page both reset commands depend on the network, not only on valid
                // details.
                Connectivity.Switch(false);
                await run.Until(() => Banner(reset), "network banner on reset");
                Assert.False(await run.CanExecute(reset.ResetEmail));
                Assert.False(await run.CanExecute(reset.ResetQuestions));
                Connectivity.Switch(true);
                await run.Until(() => reset.ResetEmail.CanExecute(null) && reset.ResetQuestions.CanExecute(null), "reset enabled again");
            }
            finally
            {
                // The network switch is shared by all tests, so it is turned back on even after a
                // failure.
                Connectivity.Switch(true);
            }
        }

        [Fact]
        public async Task ExpiredSessionLeavesTheReportUnloaded()
        {
            var run = await AppRun.Start(server.BaseUrl, email: Amelia, password: AmeliaPassword);
            var timeline = await run.Timeline();
            // The restart ends the session before the report is requested.
            server.Restart();
            await run.Execute(timeline.List[1].CompletedAction);
            var report = await run.Shows<ReportViewerViewModel>();
            // A fixed wait rather than Until, since the outcome checked is that nothing happens:
            // the report stays loading with no HTML and the same page stays on top.
            await Task.Delay(1500);
            Assert.True(await run.Run(() => report.PageState == ReportPageState.Loading && report.Html == null));
            Assert.Same(report, await run.Shows<ReportViewerViewModel>());
        }

        /// <summary>
        /// Submit once the page enables it (it stays busy for a moment after each answer).
        /// </summary>
        static async Task Submit(AppRun run, ResetQuestionViewModel question)
        {
            await run.Until(() => question.Submit.CanExecute(null), "Submit enabled");
            await run.Execute(question.Submit);
        }

        /// <summary>
        /// Fills both fields in one step and runs Login without waiting for the result; each caller
        /// waits for the page it expects.
        /// </summary>
        static async Task SignIn(AppRun run, string email, string password)
        {
            var login = await run.Shows<LoginViewModel>();
            await run.Run(() => (login.Email, login.Password) = (email, password));
            await run.Execute(login.Login);
        }

        /// <summary>
        /// Forgot password from the login page, with the details filled in.
        /// </summary>
        static async Task<ResetPasswordViewModel> OpenReset(AppRun run, string email, DateTime? born)
        {
            // Starts from the login page, so callers must be back there first.
            var login = await run.Shows<LoginViewModel>();
            await run.Execute(login.ForgotPassword);
            var reset = await run.Shows<ResetPasswordViewModel>();
            await run.Run(() => (reset.Email, reset.DateOfBirth) = (email, born));
            return reset;
        }

        /// <summary>
        /// Taps the expand button of the item on the timeline page (its Clicked handler).
        /// </summary>
        static Task Expand(AppRun run, EvaluationItemViewModel item) => run.Run(() =>
        {
            // Single throws unless exactly one timeline page is shown and exactly one button is
            // bound to the item; SendClicked then raises its Clicked handler as a tap does, with
            // no renderer.
            var page = Screen.ShownPages().OfType<TimelinePage>().Single();
            var button = Descendants(page).OfType<AccessibleButton>().Single(b => b.BindingContext == item);
            ((IButtonController)button).SendClicked();
        });

        /// <summary>
        /// Counts Begin calls before running the normal fade, so the test sees how often the page
        /// starts the dismiss animation.
        /// </summary>
        class CountedFade : FadeToAnimation
        {
            public int Runs;

            public override Task Begin()
            {
                Runs++;
                return base.Begin();
            }
        }

        /// <summary>
        /// Whether the network banner of the page on top is shown for this view model.
        /// </summary>
        static bool Banner(object viewModel)
            => Descendants(Screen.ShownPages().Last(p => p.BindingContext == viewModel)).OfType<StaticAlertPage>().Any(b => b.IsVisible);

        /// <summary>
        /// Depth first through LogicalChildren: each child comes right before its own descendants,
        /// and the element itself is left out, so controls are found without any renderer.
        /// </summary>
        static IEnumerable<Element> Descendants(Element element)
            => ((IElementController)element).LogicalChildren.SelectMany(child => Descendants(child).Prepend(child));
    }
}
