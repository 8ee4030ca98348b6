using System.Text.RegularExpressions;

namespace CertificateSelector
{
    internal sealed class RegexMatcher
    {
	public RegexMatcher(string str) : this(str, 0) { }
        private RegexOptions options = RegexOptions.None;
        private string pattern = "";

        public RegexMatcher(string str, int options)
        {
            this.options = RegexOptions.None;
            // Bit 1 wins: if flags 1 and 2 are both set, only Singleline applies.
            if((options&1) == 1) this.options |= RegexOptions.Singleline;
            else if((options&2) == 2) this.options |= RegexOptions.Multiline;
            if((options&4) == 4) this.options |= RegexOptions.IgnoreCase;
            // Always added, so case-insensitive matching does not depend on the current culture.
            this.options |= RegexOptions.CultureInvariant;
            pattern = str;
        }


        public MatchSet Match(string x)
        {
            return new MatchSet(x, Regex.Matches(x, this.pattern, this.options));
        }


        public static string ReplaceMatches(string x, string r, string a)
        {
            // Flags are 0 here, so replacement matching is case-sensitive, with no line options.
            RegexMatcher rx = new RegexMatcher(r);
            MatchSet t = rx.Match(x);
            if(!t.HasMatch()) return x;
            return t.ReplaceAll(a);
        }
    } // end class RegexMatcher
}
