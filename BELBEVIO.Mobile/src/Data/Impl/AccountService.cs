using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using BELBEVIO.ApiClient;
using Refit;

namespace BELBEVIO.Data.Impl
{
    /// <summary>
    /// Account calls on the API, with their answers mapped onto the app's data types.
    /// </summary>
    public class AccountService : IAccountService
    {
        const string AUTH_SCHEME = "Bearer";

        readonly ApiClientFactory apiClientFactory;
        readonly IProfile profile;

        public AccountService(ApiClientFactory apiClientFactory, IProfile profile)
        {
            this.apiClientFactory = apiClientFactory;
            this.profile = profile;
        }

        IApiClient Api => this.apiClientFactory.Client;

        /// <summary>
        /// On Ok the user's name is read with the new token and the user is signed in with the
        /// tokens (or the stored user refreshed); every status goes back to the caller.
        /// </summary>
        public async Task<AuthToken> Authenticate(string email, string password)
        {
            var token = await this.Api.Authenticate(new AuthArgs { Email = email, Password = password });
            if (token.Status != AuthStatus.Ok)
                return token;

            var info = await this.Api.GetCurrentUserInfo($"{AUTH_SCHEME} {token.AccessToken}");
            var user = new UserInfo
            {
                Email = info.Email,
                FirstName = info.FirstName,
                LastName = info.LastName,
                Properties = new Dictionary<string, string>
                {
                    [ApiClientFactory.AccessTokenKey] = token.AccessToken,
                    [ApiClientFactory.RefreshTokenKey] = token.RefreshToken
                }
            };

            if (await this.profile.GetUser() == null)
                await this.profile.SignIn(user);
            else
                await this.profile.Refresh(user);

            return token;
        }

        public async Task<ForgotPasswordResult> ForgotPassword(string email, DateTime birthDate)
        {
            var result = await this.Api.ForgotPassword(new ForgotPasswordArgs { Email = email, DateOfBirth = birthDate });
            return result.Success
                ? new ForgotPasswordResult(ForgotPasswordResponse.Success, result.ResetToken, result.ChallengeQuestion)
                : new ForgotPasswordResult(ForgotPasswordResponse.UnknownAccount, null, null);
        }

        public Task ResetPasswordViaEmail(string token)
            => this.Api.ResetPasswordViaEmail(new ResetPasswordEmailArgs { ResetToken = token });

        /// <summary>
        /// A wrong answer gives a result with no token.
        /// </summary>
        public async Task<ResetPasswordQuestionResult> ResetPasswordViaQuestion(string token, string answer)
        {
            var result = await this.Api.ResetPasswordQuestion(new ResetPasswordQuestionArgs { ResetToken = token, ChallengeResponse = answer });
            return new ResetPasswordQuestionResult(result.Success ? result.ResetToken : null);
        }

        public Task ResetPassword(string resetToken, string newPassword)
            => this.Api.ResetPassword(new ResetPasswordArgs { ResetToken = resetToken, NewPassword = newPassword });

        /// <summary>
        /// The API refuses a wrong current password with 403 and a weak new one with 400.
        /// </summary>
        public async Task<UpdatePasswordResult> UpdatePassword(string currentPassword, string newPassword)
        {
            try
            {
                await this.Api.UpdatePassword(new UpdatePasswordArgs { CurrentPassword = currentPassword, NewPassword = newPassword });
                return UpdatePasswordResult.Success;
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.Forbidden)
            {
                return UpdatePasswordResult.IncorrectCurrentPassword;
            }
            catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.BadRequest)
            {
                return UpdatePasswordResult.NewPasswordNotStrong;
            }
            catch (ApiException)
            {
                return UpdatePasswordResult.Unknown;
            }
        }

        /// <summary>
        /// authToken is the whole header value, "Bearer token".
        /// </summary>
        public async Task<string> GetTimelineAccessToken(string authToken)
            => (await this.Api.GetWebTimelineAccessToken(authToken)).Value;
    }
}
