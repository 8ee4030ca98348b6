/*
 * Checks that the pattern built by CreateLessThanRegex accepts exactly the decimal numbers from 0
 * up to its limit, that limits which are not plain digits throw FormatException, and that
 * WindowsFileName refuses names containing control characters.
 */
namespace ObdaLor.Tests.Solmevel
{
    using System;
    using System.Text.RegularExpressions;
    using NUnit.Framework;
    using global::Solmevel;

    [TestFixture]
    public class CommonRegexTest
    {
        [Test]
        public void CreateLessThanRegexAcceptsExactlyZeroToLimit()
        {
            foreach (var limit in new[] { 0, 7, 10, 19, 99, 100, 345, 1000 })
            {
                // Anchoring with ^ and $ makes the fragment match the whole number, so for limit
                // 99 the text "100" cannot pass by matching only "10".
                var regex = new Regex("^" + CommonRegex.CreateLessThanRegex(limit.ToString()) + "$");
                // Scans well past the limit. For example, limit 0 tests 0 to 20, and only "0" may
                // match.
                for (var n = 0; n <= limit * 2 + 20; n++)
                    Assert.AreEqual(n <= limit, regex.IsMatch(n.ToString()), "limit " + limit + ", number " + n);
            }
        }

        [Test]
        public void CreateLessThanRegexRejectsNonDigits()
        {
            foreach (var text in new[] { null, "", "12a", "-1", " 5", "1.5" })
                Assert.Throws<FormatException>(() => CommonRegex.CreateLessThanRegex(text), text);
        }

        [Test]
        public void WindowsFileNameRejectsControlCharacters()
        {
            Assert.IsTrue(CommonRegex.WindowsFileName.IsMatch("ab"));
            for (var c = '\u0000'; c <= '\u001F'; c++)
                Assert.IsFalse(CommonRegex.WindowsFileName.IsMatch("a" + c + "b"), ((int)c).ToString());
        }
    }
}
