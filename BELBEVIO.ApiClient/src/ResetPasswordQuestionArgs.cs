/*
 * Body that answers the challenge question, with the reset token and the answer text.
 */
namespace BELBEVIO.ApiClient
{
    public class ResetPasswordQuestionArgs
    {
        public string ResetToken { get; set; }
        public string ChallengeResponse { get; set; }
    }
}
