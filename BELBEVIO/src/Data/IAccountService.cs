/*
 * Declares the account operations and the enums they report with. ForgotPassword returns a token
 * and question, ResetPasswordViaQuestion returns another token-bearing result, and ResetPassword
 * takes a reset token with the new password.
 */
using System;
using System.Threading.Tasks;
using BELBEVIO.ApiClient;

namespace BELBEVIO.Data
{
    /// <summary>
    /// UnknownAccount is the first member, so it is the default value of this enum.
    /// </summary>
    public enum ForgotPasswordResponse
    {
        UnknownAccount,
        Success
    }

    /// <summary>
    /// Unknown is the first member, so default(UpdatePasswordResult) is Unknown rather than
    /// Success.
    /// </summary>
    public enum UpdatePasswordResult
    {
        Unknown,
        IncorrectCurrentPassword,
        NewPasswordNotStrong,
        Success
    }

    public interface IAccountService
    {
        Task<AuthToken> Authenticate(string email, string password);
        Task<ForgotPasswordResult> ForgotPassword(string email, DateTime birthDate);
        Task ResetPasswordViaEmail(string token);
        Task<ResetPasswordQuestionResult> ResetPasswordViaQuestion(string token, string answer);
        Task ResetPassword(string resetToken, string newPassword);
        Task<UpdatePasswordResult> UpdatePassword(string currentPassword, string newPassword);
        Task<string> GetTimelineAccessToken(string authToken);
    }
}
