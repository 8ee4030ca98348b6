/*
 * Turns an integer flag word into RegexOptions, collects regex matches into a MatchSet, and offers
 * a one-call replace that builds a default matcher, matches the input and returns the input
 * unchanged when nothing matches.
 */
using System.Text.RegularExpressions;

namespace CertificateSelector
{
    internal sealed class RegexMatcher
    {
	public RegexMatcher(string str) : this(str, 0) { }
        private RegexOptions options = RegexOptions.None;
        private string pattern = "";

        /// <summary>
        /// Bit 1 selects Singleline and excludes Multiline, so options 3 gives Singleline only; bit
        /// 4 adds IgnoreCase, and CultureInvariant is always added.
        /// </summary>
        public RegexMatcher(string str, int options)
        {
            this.options = RegexOptions.None;
            if((options&1) == 1) this.options |= RegexOptions.Singleline;
            else if((options&2) == 2) this.options |= RegexOptions.Multiline;
            if((options&4) == 4) this.options |= RegexOptions.IgnoreCase;
            this.options |= RegexOptions.CultureInvariant;
            pattern = str;
        }


        public MatchSet Match(string input)
        {
            return new MatchSet(input, Regex.Matches(input, this.pattern, this.options));
        }


        public static string ReplaceMatches(string input, string pattern, string replacement)
        {
            RegexMatcher regex = new RegexMatcher(pattern);
            MatchSet matches = regex.Match(input);
            // Skips ReplaceWith when there is no match.
            if(!matches.Success()) return input;
            return matches.ReplaceWith(replacement);
        }
    } // end class RegexMatcher
}
