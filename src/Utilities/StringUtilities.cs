/*
 * Checks email shape with a regex that requires a local part, an @, a domain label and at least
 * one dot-separated suffix.
 */
using System.Text.RegularExpressions;

namespace QUARALIX.GALVEFEN_App.Utilities
{
    public static class StringUtilities
    {
        public static bool ValidateEmail(string email)
        {
            return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^([\w\.\-]+)@([\w\-]+)(\.(\w)+)+$");
        }
    }
}
