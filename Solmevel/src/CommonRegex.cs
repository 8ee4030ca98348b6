/*
 * Holds regular-expression patterns for validating numbers, e-mail addresses, personal names, XML
 * names, Windows file names, IPv4 addresses, domain names and HTTP URLs. Small pattern strings
 * (character ranges, octet, port) are concatenated into larger ones, and the public Regex fields
 * wrap them in ^…$ so the whole input must match. CreateLessThanRegex builds a numeric-range
 * pattern on demand and returns it unanchored.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Solmevel
{
    public static class CommonRegex
    {
        /// <summary>
        /// Returns an unanchored pattern for non-negative integers up to and including the given
        /// value. It also accepts leading-zero forms; for example, "25" gives
        /// ([0-9]|[0-1][0-9]{1}|2[0-5]).
        /// </summary>
        public static string CreateLessThanRegex(string number)
        {
            Regex invalidChar = new Regex("[^0-9]");
            if (string.IsNullOrEmpty(number) || invalidChar.IsMatch(number))
                throw new FormatException();

            // Leading zeros are dropped so that the digit count reflects the real magnitude; an
            // all-zero input such as "000" then returns "0".
            number = number.TrimStart('0');

            if (number.Length == 0)
                return "0";

            if (number.Length == 1)
                return "[0-" + number + "]";

            StringBuilder result = new StringBuilder();

            // This first alternative accepts any number with fewer digits than the limit, written
            // as one to length-1 digits.
            result.Append("([0-9]");
            if (number.Length > 2)
                result.Append("{1,").Append(number.Length - 1).Append("}");

            // For each position, keep the limit's earlier digits, put a smaller digit here, and
            // allow any digits after it; a zero digit has nothing smaller and is skipped. For
            // "105", position 0 adds 0[0-9]{2} and position 1 is skipped.
            for (int i = 0; i < number.Length - 1; i++)
            {
                int minNumber = number[i] - '0';
                if (minNumber > 0)
                {
                    if (minNumber == 1)
                        result.Append("|").Append(number.Substring(0, i)).Append("0").Append("[0-9]{")
                            .Append(number.Length - i - 1).Append("}");
                    else
                        result.Append("|").Append(number.Substring(0, i)).Append("[0-").Append(minNumber - 1).Append("]")
                            .Append("[0-9]{").Append(number.Length - i - 1).Append("}");
                }
            }

            // Keeps every digit but the last and caps the last digit at the limit's last digit,
            // which makes the limit itself match.
            result.Append("|").Append(number.Substring(0, number.Length - 1)).Append("[0-")
                .Append(number[number.Length - 1]).Append("])");

            return result.ToString();
        }


        public static readonly string EmailRegex =
            @"[a-zA-Z0-9_]+[a-zA-Z0-9_\.]*\@[0-9A-Za-z_]+[0-9A-Za-z_\-]*(\.[0-9A-Za-z_]+[0-9A-Za-z_\-]*)*";

        public static readonly string UnicodeLetter =
            @"A-Za-z\u00C0-\u00D6\u00D8-\u00F6\u00F8-\u02FF\u0370-\u037D\u037F-\u1FFF\u200C-\u200D\u2070-\u218F\u2C00-\u2FEF\u3001-\uD7FF\uF900-\uFDCF\uFDF0-\uFFFD";

        /// <summary>
        /// The first word needs at least two letters; each further word follows one space and
        /// starts with a letter, then one or more letters or dots.
        /// </summary>
        public static readonly string HumanNameRegex = "[" + UnicodeLetter + @"]{2,}(\x20[" + UnicodeLetter + "][" +
                                                       UnicodeLetter + @"\.]+)*";

        public static readonly string XmlFirstChar = UnicodeLetter + "_";

        public static readonly string XmlMiddleChar = XmlFirstChar + @"0-9\u00B7\u0300-\u036F\u203F-\u2040\.\-";

        public static readonly string XmlNameString = "[" + XmlFirstChar + "][" + XmlMiddleChar + "]*";

        public static readonly string FileNameInvalidChars = @"\u0000-\u001F\<\>\:\""\/\\\|\?\*";

        /// <summary>
        /// Matches at least two characters; the first cannot be a space or dot, and the last cannot
        /// be a dot.
        /// </summary>
        public static readonly string FileName =
            @"[^" + FileNameInvalidChars + @"\u0020\.][^" + FileNameInvalidChars + @"]*[^" + FileNameInvalidChars + @"\.]";

        /// <summary>
        /// Matches 0 to 255, including zero-padded forms such as "007".
        /// </summary>
        public static readonly string ByteNumber = @"([0-1]?[0-9]{1,2}|2[0-4][0-9]|25[0-5])";

        public static readonly string UShortNumber =
            @"([0-5]?[0-9]{1,4}|6[0-4][0-9]{3}|65[0-4][0-9]{2}|655[0-2][0-9]|6553[0-5])";

        public static readonly string GeneralIpV4Address = ByteNumber + @"\." + ByteNumber + @"\." + ByteNumber + @"\." +
                                                           ByteNumber;

        public static readonly Regex GeneralIpV4 = new Regex("^" + GeneralIpV4Address + "$");

        public static readonly Regex XmlName = new Regex("^" + XmlNameString + "$");

        /// <summary>
        /// Allows one optional colon-separated prefix before the local name.
        /// </summary>
        public static readonly Regex XmlFullName = new Regex("^" + XmlNameString + @"([\:]" + XmlNameString + ")?$");

        public static readonly Regex Email = new Regex("^" + EmailRegex + "$");

        public static readonly Regex HumanName = new Regex("^" + HumanNameRegex + "$");

        /// <summary>
        /// Each label is 2 to 63 letters, digits or hyphens.
        /// </summary>
        public static readonly string InternetDomainName = @"([A-Za-z0-9][A-Za-z0-9\-]{1,62}" +
                                                           @"|[A-Za-z0-9\-]{2,63}|[A-Za-z0-9\-]{1,62}[A-Za-z0-9])";

        public static readonly string QualifiedInternetDomainName = "(" + InternetDomainName + @"\.){0,126}" +
                                                                    InternetDomainName;

        public static readonly string NetBiosName = @"[a-zA-Z0-9_\-]+";

        /// <summary>
        /// Only the "http" scheme is case-insensitive. The port group includes its leading colon,
        /// and path segments are optional.
        /// </summary>
        public static readonly string WcfHttpUrl =
            string.Format(@"(?i)http(?-i)\:" + @"\/\/(?<host>{0}|{1})(?<port>\:{2})?(\/[0-9a-zA-Z\-_\+\.]+)*",
                GeneralIpV4Address, QualifiedInternetDomainName, UShortNumber);

        public static readonly Regex WindowsFileName = new Regex("^" + FileName + "$");
    }
}
