namespace BELBEVIO.ApiClient
{
    /// <summary>
    /// Response of GetCurrentUserInfo.
    /// </summary>
    public class UserInfo
    { 
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Email { get; set; }
    }
}
