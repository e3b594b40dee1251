/*
 * Exercises the Refit clients IApiClient and IPushApiClient over real HTTP against the server run
 * by ApiServerFixture, which one instance of this class shares. Client<T> builds a fresh
 * HttpClient for each call, with a bearer header only when given a token, so a test can mix
 * signed-in and anonymous clients. SignIn always goes through an anonymous client, and Fails turns
 * an expected ApiException into a status-code check. Tests change shared server state such as
 * passwords, tokens, push registrations and mail output, so several put it back themselves, for
 * example by setting a password back.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using BELBEVIO.ApiClient;
using Refit;
using Xunit;

namespace BELBEVIO.Tests
{
    /// <summary>
    /// IApiClient and IPushApiClient, made as the app makes them, against the API stand-in.
    /// </summary>
    public class ApiClientTests : IClassFixture<ApiServerFixture>
    {
        /// <summary>
        /// Three seeded accounts whose sign-in gives three different AuthStatus values (Ok, Wgp and
        /// NoReferenceNumber), as the first test checks.
        /// </summary>
        const string Amelia = "amelia.hart@example.com", AmeliaPassword = "Complete2024";
        const string Ben = "ben.okafor@example.com", BenPassword = "Review2024";
        const string Chen = "chen.li@example.com", ChenPassword = "Draft2024";

        /// <summary>
        /// Shared by every test in the class through IClassFixture, so server-side changes carry
        /// over between tests unless undone or cleared with Restart.
        /// </summary>
        readonly ApiServerFixture server;

        public ApiClientTests(ApiServerFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// Returns a new Refit proxy on its own HttpClient. With a token, every request carries it
        /// as the default Authorization header; without one, requests go anonymous, which the 401
        /// checks rely on.
        /// </summary>
        T Client<T>(string token = null)
        {
            var http = new HttpClient { BaseAddress = new Uri(server.BaseUrl) };
            if (token != null)
            {
                http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            return RestService.For<T>(http, new RefitSettings(new NewtonsoftJsonContentSerializer()));
        }

        /// <summary>
        /// No header is needed to authenticate. A refused sign-in comes back as a status in the
        /// body rather than as an exception, as the first test shows.
        /// </summary>
        Task<AuthToken> SignIn(string email, string password) =>
            Client<IApiClient>().Authenticate(new AuthArgs { Email = email, Password = password });

        /// <summary>
        /// Requires the call to throw Refit's ApiException and compares its StatusCode. A call that
        /// succeeds or throws another type fails the test.
        /// </summary>
        static async Task Fails(int status, Func<Task> call) =>
            Assert.Equal((HttpStatusCode)status, (await Assert.ThrowsAsync<ApiException>(call)).StatusCode);

        [Fact]
        public async Task SignInGivesEachAccountStateAndRefusesWrongPassword()
        {
            var token = await SignIn(Amelia, AmeliaPassword);
            // A tuple lets status, lifetime in seconds and token type be checked in one assertion.
            Assert.Equal((AuthStatus.Ok, 3600, "Bearer"), (token.Status, token.ExpirySeconds, token.TokenType));
            Assert.NotEmpty(token.AccessToken);
            Assert.NotEmpty(token.RefreshToken);
            Assert.Equal(AuthStatus.Wgp, (await SignIn(Ben, BenPassword)).Status);
            Assert.Equal(AuthStatus.NoReferenceNumber, (await SignIn(Chen, ChenPassword)).Status);
            // A wrong password is not an HTTP error here: the response carries Unauthorized and no
            // access token.
            var wrong = await SignIn(Amelia, "Wrong2024");
            Assert.Equal(AuthStatus.Unauthorized, wrong.Status);
            Assert.Null(wrong.AccessToken);
            Assert.Equal(AuthStatus.Unauthorized, (await SignIn("nobody@example.com", AmeliaPassword)).Status);
        }

        [Fact]
        public async Task RefreshUserInfoSignOutAndRestart()
        {
            var api = Client<IApiClient>();
            var first = await SignIn(Amelia, AmeliaPassword);
            var token = await api.RefreshAuthentication(new RefreshToken { Value = first.RefreshToken });
            Assert.Equal(AuthStatus.Ok, token.Status);
            Assert.NotEqual(first.AccessToken, token.AccessToken);
            // Refresh tokens are single-use. The refresh above consumed this one, so reusing it is
            // refused with 401.
            await Fails(401, () => api.RefreshAuthentication(new RefreshToken { Value = first.RefreshToken }));
            // GetCurrentUserInfo takes the header as an argument, so the "Bearer " prefix is
            // written by hand.
            var info = await api.GetCurrentUserInfo("Bearer " + token.AccessToken);
            Assert.Equal(("Amelia", "Hart", Amelia), (info.FirstName, info.LastName, info.Email));

            // Signing out must revoke both the access token and its refresh token, as the two 401s
            // that follow check.
            await api.SignOut("Bearer " + token.AccessToken);
            await Fails(401, () => api.GetCurrentUserInfo("Bearer " + token.AccessToken));
            await Fails(401, () => api.RefreshAuthentication(new RefreshToken { Value = token.RefreshToken }));

            // After Restart an earlier token is expected to fail while a fresh sign-in with the
            // seeded password still works.
            server.Restart();
            await Fails(401, () => api.GetCurrentUserInfo("Bearer " + first.AccessToken));
            Assert.Equal(AuthStatus.Ok, (await SignIn(Amelia, AmeliaPassword)).Status);
        }

        [Fact]
        public async Task UpdatePasswordChecksCurrentAndNewPassword()
        {
            var api = Client<IApiClient>((await SignIn(Amelia, AmeliaPassword)).AccessToken);
            // Expected answers: a wrong current password gives 403, a new password differing only
            // by a missing capital letter gives 400, and a client without a token gives 401.
            await Fails(403, () => api.UpdatePassword(new UpdatePasswordArgs { CurrentPassword = "Wrong2024", NewPassword = "Changed2025" }));
            await Fails(400, () => api.UpdatePassword(new UpdatePasswordArgs { CurrentPassword = AmeliaPassword, NewPassword = "changed2025" }));
            await Fails(401, () => Client<IApiClient>().UpdatePassword(new UpdatePasswordArgs { CurrentPassword = AmeliaPassword, NewPassword = "Changed2025" }));

            // The successful change is reverted at the end so later tests on the shared server can
            // still sign in with the seeded password.
            await api.UpdatePassword(new UpdatePasswordArgs { CurrentPassword = AmeliaPassword, NewPassword = "Changed2025" });
            Assert.Equal(AuthStatus.Unauthorized, (await SignIn(Amelia, AmeliaPassword)).Status);
            Assert.Equal(AuthStatus.Ok, (await SignIn(Amelia, "Changed2025")).Status);
            await api.UpdatePassword(new UpdatePasswordArgs { CurrentPassword = "Changed2025", NewPassword = AmeliaPassword });
        }

        [Fact]
        public async Task TimelineAndReportOfTheCompletedEvaluation()
        {
            var api = Client<IApiClient>((await SignIn(Amelia, AmeliaPassword)).AccessToken);
            var timeline = await api.GetTimeline();
            // Single requires exactly one evaluation with each status; a second "Complete" entry
            // would fail the test.
            var complete = timeline.Single(t => t.Status == "Complete");
            Assert.All(complete.Items, i => Assert.Equal(TimelineItemState.Completed, i.Status));
            // Documents is optional per item, so null counts as zero institutions; the completed
            // evaluation must list two in total.
            Assert.Equal(2, complete.Items.Sum(i => i.Documents?.Institutions.Length ?? 0));
            var pending = timeline.Single(t => t.Status == "In progress").Items.Where(i => i.Status == TimelineItemState.Pending).ToList();
            // Comparing with true turns the null-propagated bool? into false for items that have
            // no documents.
            Assert.Contains(pending, i => i.Documents?.Institutions[0].Documents.Any(d => d.Status == "Not Received") == true);

            var report = await api.DownloadReport();
            // The report arrives as an HTML string. The institution name must appear HTML-encoded,
            // with quotes as &quot; and the ampersand as &amp;.
            Assert.StartsWith("<!DOCTYPE html>", report);
            Assert.Contains(complete.ReferenceNumber, report);
            Assert.Contains("Liceo Scientifico &quot;Galvani&quot; &amp; Istituto Tecnico", report);
            // The Wgp account is expected to get 404 for its report, and an anonymous timeline
            // request gets 401.
            await Fails(404, async () => await Client<IApiClient>((await SignIn(Ben, BenPassword)).AccessToken).DownloadReport());
            await Fails(401, () => Client<IApiClient>().GetTimeline());
        }

        [Fact]
        public async Task NotificationsNewerThanLastRequestInBothForms()
        {
            var token = (await SignIn(Amelia, AmeliaPassword)).AccessToken;
            // DateTimeOffset.MinValue as LastRequest asks for every notification, three for this
            // account.
            var args = new NotificationArgs { LocaleCode = "en", LastRequest = DateTimeOffset.MinValue };
            Assert.Equal(3, (await Client<IApiClient>(token).GetNotifications(args)).Count);
            await Fails(401, () => Client<IApiClient>().GetNotifications(args));

            // A later LastRequest must return only the two newer notifications. Here the header
            // form passes the token as an argument on an anonymous client.
            args.LastRequest = new DateTimeOffset(2025, 5, 1, 0, 0, 0, TimeSpan.Zero);
            var newer = await Client<IApiClient>().GetNotificationsWithHeader("Bearer " + token, args);
            Assert.Equal(new[] { "Application received", "Documents needed" }, newer.Select(n => n.Title));
        }

        [Fact]
        public async Task WebTimelineTokenInBothForms()
        {
            var token = (await SignIn(Chen, ChenPassword)).AccessToken;
            // Both token forms must work, and for the NoReferenceNumber account: the header passed
            // as an argument, or the default header of an authenticated client.
            Assert.NotEmpty((await Client<IApiClient>().GetWebTimelineAccessToken("Bearer " + token)).Value);
            Assert.NotEmpty((await Client<IApiClient>(token).GetWebTimelineAccessToken()).Value);
            await Fails(401, () => Client<IApiClient>().GetWebTimelineAccessToken());
        }

        [Fact]
        public async Task ForgotPasswordByQuestionThenByEmail()
        {
            var api = Client<IApiClient>();
            // A wrong date of birth gives Success false without an exception. The right day with a
            // time of day added still succeeds.
            Assert.False((await api.ForgotPassword(new ForgotPasswordArgs { Email = Ben, DateOfBirth = new DateTime(1990, 9, 29) })).Success);
            var forgot = await api.ForgotPassword(new ForgotPasswordArgs { Email = Ben, DateOfBirth = new DateTime(1990, 9, 30, 13, 0, 0) });
            Assert.Equal((true, "In which city were you born?"), (forgot.Success, forgot.ChallengeQuestion));
            // A different city fails, while the padded lower-case answer passes, so the answer is
            // expected to be matched after trimming and regardless of case.
            Assert.False((await api.ResetPasswordQuestion(new ResetPasswordQuestionArgs { ResetToken = forgot.ResetToken, ChallengeResponse = "Abuja" })).Success);
            var answered = await api.ResetPasswordQuestion(new ResetPasswordQuestionArgs { ResetToken = forgot.ResetToken, ChallengeResponse = " lagos " });
            Assert.True(answered.Success);
            // An unknown reset token is an HTTP 400, unlike the Success flags above.
            await Fails(400, () => api.ResetPassword(new ResetPasswordArgs { ResetToken = "unknown", NewPassword = "Changed2025" }));
            // Uses the reset token returned by the answered question, not the one from
            // ForgotPassword.
            await api.ResetPassword(new ResetPasswordArgs { ResetToken = answered.ResetToken, NewPassword = "Changed2025" });
            Assert.Equal(AuthStatus.Wgp, (await SignIn(Ben, "Changed2025")).Status);

            // By e-mail, back to the first password with the token that the printed e-mail holds.
            var mail = new StringWriter();
            // Pointing the server's mail output at a StringWriter lets the test read the text of
            // the sent e-mail.
            server.State.Mail = mail;
            forgot = await api.ForgotPassword(new ForgotPasswordArgs { Email = Ben, DateOfBirth = new DateTime(1990, 9, 30) });
            await api.ResetPasswordViaEmail(new ResetPasswordEmailArgs { ResetToken = forgot.ResetToken });
            // Takes the word characters after "?token=" that follow the recipient line; [^?]*
            // skips everything before the query.
            var link = Regex.Match(mail.ToString(), "To: " + Ben + "[^?]*\\?token=(\\w+)");
            // Restores the seeded password so the account ends as the other tests expect.
            await api.ResetPassword(new ResetPasswordArgs { ResetToken = link.Groups[1].Value, NewPassword = BenPassword });
            Assert.Equal(AuthStatus.Unauthorized, (await SignIn(Ben, "Changed2025")).Status);
            Assert.Equal(AuthStatus.Wgp, (await SignIn(Ben, BenPassword)).Status);
        }

        [Fact]
        public async Task PushRegistrationAndUnregistration()
        {
            var push = Client<IPushApiClient>();
            // The push API takes the e-mail, a JWT and an install id in the body rather than an
            // Authorization header, and the server keys registrations by InstallId.
            var args = new RegisterArgs { Email = Amelia, Jwt = (await SignIn(Amelia, AmeliaPassword)).AccessToken, InstallId = "install-1", IsAndroid = true };
            await push.Registration(args);
            Assert.Equal(Amelia, server.State.Push["install-1"].Email);
            // The same call with IsUnRegister set must remove the entry for that install id.
            args.IsUnRegister = true;
            await push.Registration(args);
            Assert.False(server.State.Push.ContainsKey("install-1"));
        }
    }
}
