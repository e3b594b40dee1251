/*
 * Checks the app's page registrations and its start-up, consent, intro and sign-in flows through
 * AppRun against the ApiServerFixture server. The first test navigates to every registered page.
 * It checks that each page's binding context is the matching view model and that each resource key
 * its embedded XAML names can be found. The other tests start runs with different stored consent,
 * intro, user, biometrics or platform settings and follow the screens, alerts and stored settings
 * that result, including the refresh of a refused access token.
 */
using System;
using System.Linq;
using System.IO;
using BELBEVIO.Data;
using BELBEVIO.Host.Platform;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BELBEVIO.Account;
using BELBEVIO.Device.Impl;
using BELBEVIO.Intro;
using BELBEVIO.Root;
using BELBEVIO.Timeline;
using Microsoft.AppCenter;
using Plugin.Fingerprint;
using Xamarin.Essentials;
using Prism.Navigation;
using Xamarin.Forms;
using Xunit;

namespace BELBEVIO.Tests
{
    public class AppTests : IClassFixture<ApiServerFixture>
    {
        const string Amelia = "amelia.hart@example.com", AmeliaPassword = "Complete2024";

        readonly ApiServerFixture server;

        public AppTests(ApiServerFixture server)
        {
            this.server = server;
        }

        [Fact]
        public async Task EveryRegisteredPageOpensWithItsViewModelAndResources()
        {
            var run = await AppRun.Start(server.BaseUrl, email: Amelia, password: AmeliaPassword);
            var assembly = typeof(App).Assembly;
            // Waits for a page of that type to be shown, then looks up the view model named by
            // replacing Page with ViewModel.
            async Task Check(string name)
            {
                var page = await run.Until(() => Screen.ShownPages().FirstOrDefault(p => p.GetType().Name == name), name);
                var viewModel = assembly.GetTypes().SingleOrDefault(t => t.Name == name.Replace("Page", "ViewModel"));
                // Without such a view model, the page must come from another assembly or have no
                // binding context.
                Assert.True(viewModel == null ? page.GetType().Assembly != assembly || page.BindingContext == null : viewModel.IsInstanceOfType(page.BindingContext), name);
                // The page's XAML is found among embedded resources by name suffix; pages without
                // one skip the resource check.
                var xaml = assembly.GetManifestResourceNames().SingleOrDefault(r => r.EndsWith("." + name + ".xaml"));
                if (xaml == null)
                    return;
                using var reader = new StreamReader(assembly.GetManifestResourceStream(xaml));
                // Every StaticResource or DynamicResource key in the XAML must exist in the page's
                // resources or the application's, checked on the app's thread.
                foreach (Match key in Regex.Matches(reader.ReadToEnd(), @"\{(?:Static|Dynamic)Resource (\w+)\}"))
                    Assert.True(await run.Run(() => page.Resources.ContainsKey(key.Groups[1].Value) || Application.Current.Resources.TryGetValue(key.Groups[1].Value, out _)), $"{name}: {key.Groups[1].Value}");
            }

            await Check("StartupPage");
            await run.Timeline();
            var navigation = run.Resolve<INavigationService>();
            // One parameter set carrying a ForgotPasswordResult is passed to every navigation, for
            // the pages that read it.
            var parameters = new NavigationParameters { { "Result", new ForgotPasswordResult(ForgotPasswordResponse.Success, "t", "Pet?") } };
            var uris = new[] { "/NavigationPage/LoginPage", "/UpdatePasswordPage", "/ResetPasswordPage", "/ResetQuestionPage", "/SettingsPage", "/GdprPage", "/FeatureListPage", "/NotificationPage", "/MainPage/NavigationPage/TimelinePage", "/WebPage", "/AdminPage", "/ReportViewerPage" };
            foreach (var uri in uris)
            {
                await run.Run(() => navigation.NavigateAsync(uri, parameters));
                // Each URI segment names a page expected on screen, so a nested URI checks every
                // page it stacks.
                foreach (var name in uri.Split('/').Skip(1))
                    await Check(name);
            }
            // Declines the alert left open by the navigations.
            await run.Answer(false);
        }

        [Fact]
        public async Task StartupRoutesByConsentIntroAndStoredUser()
        {
            // Without consent start-up shows the consent page, without the intro the feature list,
            // and with no stored user the login page.
            Assert.NotNull(await (await AppRun.Start(server.BaseUrl, consent: false)).Shows<GdprViewModel>());
            Assert.NotNull(await (await AppRun.Start(server.BaseUrl, intro: false)).Shows<FeatureListViewModel>());
            Assert.NotNull(await (await AppRun.Start(server.BaseUrl)).Shows<LoginViewModel>());
            Assert.NotNull(await (await AppRun.Start(server.BaseUrl, email: Amelia, password: AmeliaPassword)).Timeline());
            // With biometrics on, a stored user still lands on login first and is signed in
            // through the fingerprint prompt.
            var run = await AppRun.Start(server.BaseUrl, email: Amelia, password: AmeliaPassword, biometrics: true);
            await run.Shows<LoginViewModel>();
            await run.Until(() => CrossFingerprint.Current.Prompt, "fingerprint prompt");
            CrossFingerprint.Current.Answer(true);
            await run.Shows<NotificationViewModel>();
        }

        [Fact]
        public async Task ConsentOpensTheTermsAndAcceptGoesToTheIntro()
        {
            var run = await AppRun.Start(server.BaseUrl, consent: false, intro: false);
            var gdpr = await run.Shows<GdprViewModel>();
            await run.Execute(gdpr.Terms);
            // Terms must print the terms URI as an opened browser link.
            Assert.Contains("[browser] " + Constants.TermsAndConditionUri, run.Printed);
            await run.Execute(gdpr.Accept);
            await run.Shows<FeatureListViewModel>();
            // Accept stores consent and moves on to the intro.
            Assert.True(run.Resolve<IAppSettings>().HasAcceptedDataPrivacy);
        }

        [Fact]
        public async Task IntroPagesFourSlidesAndDoneOpensLogin()
        {
            var run = await AppRun.Start(server.BaseUrl, intro: false);
            var intro = await run.Shows<FeatureListViewModel>();
            Assert.Equal(4, intro.IntroList.Count);
            // No left arrow on the first slide, no right arrow on the last of the four, both in
            // between.
            Assert.Equal((false, true), (intro.ShowLeftArrow, intro.ShowRightArrow));
            for (var i = 0; i < 3; i++)
                await run.Execute(intro.Next);
            Assert.Equal((true, false), (intro.ShowLeftArrow, intro.ShowRightArrow));
            await run.Execute(intro.Previous);
            Assert.Equal((true, true), (intro.ShowLeftArrow, intro.ShowRightArrow));
            // Skip stores HasViewedIntro and opens login.
            await run.Execute(intro.Skip);
            await run.Shows<LoginViewModel>();
            Assert.True(run.Resolve<IAppSettings>().HasViewedIntro);
        }

        [Fact]
        public async Task SignInOffersBiometricsThenAsksForNotificationsOnIos()
        {
            var run = await AppRun.Start(server.BaseUrl);
            var login = await run.Shows<LoginViewModel>();
            // Login is enabled only with both fields filled and a connection; Connectivity is
            // switched back right after.
            Assert.False(await run.CanExecute(login.Login));
            await run.Run(() => (login.Email, login.Password) = (Amelia, AmeliaPassword));
            Assert.True(await run.CanExecute(login.Login));
            Connectivity.Switch(false);
            Assert.False(await run.CanExecute(login.Login));
            Connectivity.Switch(true);

            await run.Execute(login.Login);
            // Declining the biometrics offer leaves IsBiometricsEnabled false and continues to the
            // notifications page.
            Assert.Equal(await run.Localized("BiometricsConfirmation"), await run.Answer(false));
            await run.Shows<NotificationViewModel>();
            Assert.False(run.Resolve<IAppSettings>().IsBiometricsEnabled);
            Assert.Equal("Amelia", (await run.Resolve<IProfile>().GetUser()).FirstName);

            // The same sign-in on Android reaches the timeline after the biometrics offer is
            // declined.
            run = await AppRun.Start(server.BaseUrl, platform: "Android");
            login = await run.Shows<LoginViewModel>();
            await run.Run(() => (login.Email, login.Password) = (Amelia, AmeliaPassword));
            await run.Execute(login.Login);
            await run.Answer(false);
            await run.Timeline();
        }

        [Fact]
        public async Task SignInFailuresAlertAndClearThePassword()
        {
            var run = await AppRun.Start(server.BaseUrl);
            var login = await run.Shows<LoginViewModel>();
            // Fills the fields, taps login, then accepts the resulting alert and returns its text.
            async Task<string> SignIn(string email, string password)
            {
                await run.Run(() => (login.Email, login.Password) = (email, password));
                await run.Execute(login.Login);
                return await run.Answer(true);
            }

            Assert.Equal(await run.Localized("LoginFailure"), await SignIn(Amelia, "Wrong2024"));
            // A wrong password empties the password field.
            await run.Until(() => login.Password == "", "password cleared");
            Assert.Equal(await run.Localized("WGPError"), await SignIn("ben.okafor@example.com", "Review2024"));
            Assert.Equal(await run.Localized("AppNotSubmitted"), await SignIn("chen.li@example.com", "Draft2024"));
            // The launcher line must contain WebTimelineUriFormat with its {0} placeholder
            // removed.
            await run.Until(() => run.Printed.Contains("[launcher] " + Constants.WebTimelineUriFormat.Replace("{0}", "")), "web timeline opened");
            // None of these failed sign-ins stores a user.
            Assert.Null(await run.Resolve<IProfile>().GetUser());

            // With a base address the fixture does not serve, sign-in shows the generic error and
            // logs an ApiRequestException.
            run = await AppRun.Start("http://127.0.0.1:1/v1");
            login = await run.Shows<LoginViewModel>();
            Assert.Equal(await run.Localized("GenericError"), await SignIn(Amelia, AmeliaPassword));
            Assert.Contains("TrackError ApiRequestException", File.ReadAllText(AppCenter.LogPath));
        }

        [Fact]
        public async Task ARefusedAccessTokenIsRefreshedStoredAndTheCallSentAgain()
        {
            var run = await AppRun.Start(server.BaseUrl, email: Amelia, password: AmeliaPassword);
            await run.Timeline();
            var profile = run.Resolve<IProfile>();
            // Token stored in the user's properties before the server forgets it.
            var before = (await profile.GetUser()).Properties["AccessToken"];
            // Emptying the server's access table refuses the stored token while its refresh token
            // still works.
            server.State.Access.Clear();
            // The call must still succeed through a refresh and resend; afterwards the stored
            // token is new and known to the server.
            Assert.NotEmpty(await run.Resolve<IEvaluationService>().GetNotifications(new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc)));
            var after = (await profile.GetUser()).Properties["AccessToken"];
            Assert.NotEqual(before, after);
            Assert.True(server.State.Access.ContainsKey(after));
        }
    }
}
