using Refit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;


namespace BELBEVIO.ApiClient
{
    /// <summary>
    /// Refit builds each request from these attributes; paths are relative to the HttpClient base
    /// address.
    /// </summary>
    public interface IApiClient
    {
        [Post("/auth")]
        Task<AuthToken> Authenticate([Body]AuthArgs args);

        /// <summary>
        /// The body is a RefreshToken whose JSON name is "RefreshToken", not the "refreshToken" of
        /// the response.
        /// </summary>
        [Post("/auth/refresh")]
        Task<AuthToken> RefreshAuthentication([Body]RefreshToken refreshToken);
        
        /// <summary>
        /// Gets the first name and last name of the logged in user 
        /// </summary>
        /// <param name="authToken">Should be in the format Bearer {JWT}</param>
        [Get("/user/info")]
        Task<UserInfo> GetCurrentUserInfo([Header("Authorization")]String authToken);

        /// <summary>
        /// No Authorization parameter, so any token must come from the HttpClient.
        /// </summary>
        [Post("/user/updatepassword")]
        Task UpdatePassword([Body]UpdatePasswordArgs args);

        /// <summary>
        /// Signs out if user is signed in
        /// </summary>
        /// <param name="authHeader">In the form Bearer accesstoken</param>
        [Post("/user/signout")]
        Task SignOut([Header("Authorization")]string authHeader);

        /// <summary>
        /// No header parameter, so authorization depends on how the HttpClient is set up.
        /// </summary>
        [Get("/timeline")]
        Task<List<Timeline>> GetTimeline();

        /// <summary>
        /// Posts rather than gets so the locale and last request time travel in the body.
        /// </summary>
        [Post("/notifications")]
        Task<List<NotificationItem>> GetNotifications([Body] NotificationArgs args);

        /// <summary>
        /// Same endpoint as GetNotifications, with the Authorization header given per call.
        /// </summary>
        [Post("/notifications")]
        Task<List<NotificationItem>> GetNotificationsWithHeader([Header("Authorization")] string authToken, [Body] NotificationArgs args);

        /// <summary>
        /// Obtains the token which will be required to get the timeline from the website
        /// </summary>
        /// <param name="authToken">In form Bearer accessToken</param>
        [Get("/auth/sat/timeline")]
        Task<AccessToken> GetWebTimelineAccessToken([Header("Authorization")] string authToken);

        /// <summary>
        /// Obtains the token which will be required to get the timeline from the website
        /// </summary>
        [Get("/auth/sat/timeline")]
        Task<AccessToken> GetWebTimelineAccessToken();

        /// <summary>
        /// Step one of the reset; the returned ResetToken feeds ResetPasswordQuestion or
        /// ResetPasswordViaEmail.
        /// </summary>
        [Post("/user/forgotpassword")]
        Task<ForgotPasswordResult> ForgotPassword([Body] ForgotPasswordArgs args);


        [Post("/user/resetpassword/question")]
        Task<ResetPasswordQuestionResult> ResetPasswordQuestion([Body] ResetPasswordQuestionArgs args);

        [Post("/user/resetpassword/requestemail")]
        Task ResetPasswordViaEmail([Body] ResetPasswordEmailArgs args);

        /// <summary>
        /// Final step; it needs a ResetToken from an earlier step.
        /// </summary>
        [Post("/user/resetpassword/finish")]
        Task ResetPassword([Body] ResetPasswordArgs args);

        /// <summary>
        /// The response body is returned as a string, with no JSON deserialization.
        /// </summary>
        [Post("/report/download/withjwt")]
        Task<string> DownloadReport();
    }
}
