/*
 * Email and password credentials sent as the body of the authentication request.
 */
namespace BELBEVIO.ApiClient
{
    public class AuthArgs
    {
        public string Email { get; set; }

        public string Password { get; set; }
    }
}
