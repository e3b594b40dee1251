using System.Text.RegularExpressions;

namespace BELBEVIO.Utilities
{
    public static class RegexUtilities
    {
        /// <summary>
        /// The rule that PasswordRule states: eight characters or more, with an upper-case
        /// letter, a lower-case letter and a digit.
        /// </summary>
        public static bool IsValidPassword(string password)
            => password != null &&
               Regex.IsMatch(password, @"^(?=.*\p{Lu})(?=.*\p{Ll})(?=.*\d).{8,}$", RegexOptions.Singleline);

        /// <summary>
        /// One "@" between a name and a dotted domain, with no spaces.
        /// </summary>
        public static bool IsValidEmail(this string email)
            => email != null &&
               Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
    }
}
