/*
 * Outcome of a forgot-password request: a success flag, a reset token and a challenge question.
 */
namespace BELBEVIO.ApiClient
{
    public class ForgotPasswordResult
    {
        public bool Success { get; set; }
        public string ResetToken { get; set; }
        public string ChallengeQuestion { get; set; }
    }
}
