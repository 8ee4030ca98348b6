using System.Text.RegularExpressions;

namespace App.Networking
{
    internal static class PathConstants
    {
        /// <summary>Separator of remote paths.</summary>
        internal static string Separator = "/";
    }

    /// <summary>
    /// File masks for listings: * stands for any run of characters, ? for one character.
    /// </summary>
    internal static class PathMatcher
    {
        internal static bool IsMatch(string name, string mask, bool ignoreCase)
        {
            string pattern = "^" + Regex.Escape(mask).Replace("\\*", ".*").Replace("\\?", ".") + "$";
            return Regex.IsMatch(name, pattern, ignoreCase ? RegexOptions.IgnoreCase | RegexOptions.CultureInvariant : RegexOptions.None);
        }
    }
}
