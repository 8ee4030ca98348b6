using System;
using System.Text.RegularExpressions;
using CertificateSelector;

namespace App.Networking
{
  /* Wrapper around the static Regex methods.
   * A PatternMatcher keeps a regular expression pattern together with its
   *  options and passes both to Regex on every call of IsMatch() or Matches().
   */
  sealed class PatternMatcher
  {
    /* Create a PatternMatcher regular expression object with options - so 
     *  we can specify case insensitivity easily.
     */
    public PatternMatcher(string aP) : this(aP, 0)
    {
      /* delegate to 2-param version of constructor */
    }

    private RegexOptions mRO = RegexOptions.None;
    private string mP = "";

    /* Create and set our own set of options, using 
     * An integer, and a few convenient bits.
     * So, we don't have to import anything to specify
     * regular expression options.
     * Singleline takes precedence over Multiline.
    */
    public PatternMatcher(string aP, int aO)
    {
      mRO = RegexOptions.None;
      // Other bits are ignored. For example, aO = 7 gives Singleline, IgnoreCase and
      // CultureInvariant, but not Multiline.
      if ((aO & 0x01) == 0x01)
        mRO |= RegexOptions.Singleline;
      else if ((aO & 0x02) == 0x02)
        mRO |= RegexOptions.Multiline; 
      if ((aO & 0x04) == 0x04)
        mRO |= RegexOptions.IgnoreCase;
      // This is added for every value of aO, so case-insensitive matching does not depend on the
      // current culture.
      mRO |= RegexOptions.CultureInvariant;
      mP = aP;
    }

    /* call the Regex.IsMatch() static method */
    public Boolean IsMatch(string aI)
    {
      // The pattern is only stored by the constructor, so an invalid pattern throws here or in
      // Matches(), not at construction.
      return Regex.IsMatch(aI, mP, mRO);
    }

    /* This is an API which returns our customized 'MatchCollection'
    */
    public MatchSet Matches(string InputStr)
    {
       return new MatchSet(InputStr, Regex.Matches(InputStr, mP, mRO));
    }

    /* This is a convenience API. Passed in an input string, the
    *  pattern to search for, and the replacement string, find the
    *  pattern in input string, and replace it with the supplied
    *  replacement string.
    */
    public static String Replace(string Input, string Pattern, string Replacement)
     {
       // Options 0 means matching here is always case-sensitive.
       PatternMatcher regex  = new PatternMatcher(Pattern, 0);
       MatchSet matches = regex.Matches(Input);

       if(matches.Success())
       {
          return matches.ReplaceWith(Replacement);
       }
       else
       {
          return Input; /* nothing to replace */
       }
     }
  }
}
