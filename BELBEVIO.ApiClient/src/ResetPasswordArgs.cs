/*
 * Body for the final reset step, with the reset token and the new password.
 */
namespace BELBEVIO.ApiClient
{
    public class ResetPasswordArgs
    {
        public string ResetToken { get; set; }
        public string NewPassword { get; set; }
    }
}
