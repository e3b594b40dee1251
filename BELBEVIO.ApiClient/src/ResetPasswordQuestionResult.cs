/*
 * Result of answering the challenge question: a success flag and a reset token.
 */
namespace BELBEVIO.ApiClient
{
    public class ResetPasswordQuestionResult
    {
        public bool Success { get; set; }
        public string ResetToken { get; set; }

    }
}
