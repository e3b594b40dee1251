/*
 * Immutable outcome of IAccountService.ForgotPassword: the response kind plus a token and a
 * challenge question, all fixed by the constructor.
 */
namespace BELBEVIO.Data
{
    public class ForgotPasswordResult
    {
        /// <summary>
        /// No checks are made: token and question are stored as given, including null, whatever the
        /// response is.
        /// </summary>
        public ForgotPasswordResult(ForgotPasswordResponse response, string token, string question)
        {
            Response = response;
            Token = token;
            ChallengeQuestion = question;
        }

        public ForgotPasswordResponse Response { get; }
        public string Token { get; }
        public string ChallengeQuestion { get; }
    }
}
