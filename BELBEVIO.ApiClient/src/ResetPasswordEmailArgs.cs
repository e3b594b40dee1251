/*
 * Body that asks for a reset email and carries only the reset token.
 */
namespace BELBEVIO.ApiClient
{
    public class ResetPasswordEmailArgs
    {
        public string ResetToken { get; set; }
    }
}
