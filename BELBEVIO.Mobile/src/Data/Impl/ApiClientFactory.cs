using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using BELBEVIO.ApiClient;
using Refit;

namespace BELBEVIO.Data.Impl
{
    /// <summary>
    /// Makes the IApiClient for the configured base address. Started by the container, and again
    /// when the base address changes; the services read Client on each call, so they follow.
    /// </summary>
    public class ApiClientFactory : IStartable
    {
        /// <summary>
        /// Keys of the tokens in the signed-in user's UserInfo.Properties.
        /// </summary>
        public const string AccessTokenKey = "AccessToken";
        public const string RefreshTokenKey = "RefreshToken";

        readonly IAppSettings appSettings;
        readonly IProfile profile;

        public ApiClientFactory(IAppSettings appSettings, IProfile profile)
        {
            this.appSettings = appSettings;
            this.profile = profile;
        }

        public IApiClient Client { get; private set; }

        public void Start()
        {
            var settings = new RefitSettings(new NewtonsoftJsonContentSerializer());
            var baseAddress = new Uri(this.appSettings.BaseApiUri);

            // The refresh call goes without the handler, so a refused refresh is not refreshed
            // again.
            var refreshClient = RestService.For<IApiClient>(new HttpClient { BaseAddress = baseAddress }, settings);
            var handler = new AuthenticationHandler(this.profile, refreshClient)
            {
                InnerHandler = new HttpClientHandler()
            };
            this.Client = RestService.For<IApiClient>(new HttpClient(handler) { BaseAddress = baseAddress }, settings);
        }

        /// <summary>
        /// Puts the stored user's access token on each call that carries no Authorization; on a
        /// 401 it refreshes the tokens once and sends the call again. A failed refresh hands the
        /// 401 to the caller.
        /// </summary>
        class AuthenticationHandler : DelegatingHandler
        {
            readonly IProfile profile;
            readonly IApiClient refreshClient;

            public AuthenticationHandler(IProfile profile, IApiClient refreshClient)
            {
                this.profile = profile;
                this.refreshClient = refreshClient;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                if (request.Headers.Authorization != null)
                    return await base.SendAsync(request, cancellationToken);

                var user = await this.profile.GetUser();
                var accessToken = Token(user, AccessTokenKey);
                if (accessToken == null)
                    return await base.SendAsync(request, cancellationToken);

                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                var response = await base.SendAsync(request, cancellationToken);
                if (response.StatusCode != HttpStatusCode.Unauthorized)
                    return response;

                var newAccessToken = await this.Refresh(user);
                if (newAccessToken == null)
                    return response;

                response.Dispose();
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", newAccessToken);
                return await base.SendAsync(request, cancellationToken);
            }

            /// <summary>
            /// Stores the new tokens on the user and returns the new access token, or null when
            /// there is no refresh token or the API refuses it.
            /// </summary>
            async Task<string> Refresh(UserInfo user)
            {
                var refreshToken = Token(user, RefreshTokenKey);
                if (refreshToken == null)
                    return null;

                AuthToken token;
                try
                {
                    token = await this.refreshClient.RefreshAuthentication(new RefreshToken { Value = refreshToken });
                }
                catch (ApiException)
                {
                    return null;
                }
                if (string.IsNullOrEmpty(token?.AccessToken))
                    return null;

                await this.profile.Refresh(new UserInfo
                {
                    Email = user.Email,
                    FirstName = user.FirstName,
                    LastName = user.LastName,
                    Properties = new Dictionary<string, string>(user.Properties)
                    {
                        [AccessTokenKey] = token.AccessToken,
                        [RefreshTokenKey] = token.RefreshToken
                    }
                });
                return token.AccessToken;
            }

            static string Token(UserInfo user, string key)
                => user?.Properties != null && user.Properties.TryGetValue(key, out var value) && !string.IsNullOrEmpty(value)
                    ? value
                    : null;
        }
    }
}
