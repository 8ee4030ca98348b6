namespace ObdaLor.Tests.Networking
{
    using App.Networking;
    using NUnit.Framework;

    [TestFixture]
    public class PatternMatcherTest
    {
        /// <summary>
        /// On "a\nb", the cases expect option 4 to let "A" match "a", 1 to let "." cross the
        /// newline, and 2 but not 3 to let "^" match at "b".
        /// </summary>
        [TestCase(0, "A", false)]
        [TestCase(4, "A", true)]
        [TestCase(0, "a.b", false)]
        [TestCase(1, "a.b", true)]
        [TestCase(2, "^b", true)]
        [TestCase(3, "^b", false)]
        public void Options_ChangeHowThePatternMatches(int options, string pattern, bool expected)
        {
            Assert.That(new PatternMatcher(pattern, options).IsMatch("a\nb"), Is.EqualTo(expected));
        }

        [Test]
        public void Replace_ReplacesEveryMatchWithItsGroups()
        {
            Assert.That(PatternMatcher.Replace("x=1, y=2", @"(\w)=(\d)", "$2:$1"), Is.EqualTo("1:x, 2:y"));
        }

        [Test]
        public void Replace_WithoutAMatchReturnsTheInput()
        {
            Assert.That(PatternMatcher.Replace("abc", "X", "y"), Is.EqualTo("abc"));
        }
    }
}
