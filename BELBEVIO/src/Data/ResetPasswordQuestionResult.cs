/*
 * Outcome of a security-question reset, holding only the returned token.
 */
namespace BELBEVIO.Data
{
    public class ResetPasswordQuestionResult
    {
        public ResetPasswordQuestionResult(string token)
        {
            Token = token;
        }

        /// <summary>
        /// Computed on each read: null, empty or whitespace-only tokens all count as failure.
        /// </summary>
        public bool Success => !string.IsNullOrWhiteSpace(Token);
        public string Token { get; }
    }
}
