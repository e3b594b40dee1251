/*
 * Push registration body with email, JWT, install id and a platform flag, where IsUnRegister marks
 * an unregistration instead.
 */
using System;

namespace BELBEVIO.ApiClient
{
    public class RegisterArgs
    {
        public bool IsUnRegister { get; set; }
        public String Email { get; set; }
        
        public string Jwt { get; set; }
        public string InstallId { get; set; }

        public bool IsAndroid { get; set; }
    }
}
