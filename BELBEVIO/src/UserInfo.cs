/*
 * A user's email and names, with a Properties dictionary for further string values; it is the type
 * IProfile signs in and hands out.
 */
using System.Collections.Generic;

namespace BELBEVIO
{
    public class UserInfo
    {
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Dictionary<string, string> Properties { get; set; }
    }
}
