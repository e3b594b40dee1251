/*
 * Email and date of birth sent to start a forgot-password request.
 */
using System;

namespace BELBEVIO.ApiClient
{
    public class ForgotPasswordArgs
    {
        public string Email { get; set; }
        public DateTime DateOfBirth { get; set; }
    }
}
