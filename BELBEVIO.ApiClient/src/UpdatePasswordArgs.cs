namespace BELBEVIO.ApiClient
{
    /// <summary>
    /// Current password for the signed-in user, plus the new one.
    /// </summary>
    public class UpdatePasswordArgs
    {
        public string CurrentPassword { get; set; }
        public string NewPassword { get; set; }
    }
}
