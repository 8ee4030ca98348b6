/*
 * Tests four helpers directly, with no network: a regex replace, a file writer, certificate-list
 * event arguments that decode their bytes, and a dictionary enumerator that maps values. Each test
 * compares results with literal expectations.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using CertificateSelector;
using nsoftware.IPWorksWS;
using NUnit.Framework;

namespace ObdaLor.Tests.WebSocket
{
    [TestFixture]
    public class UtilitiesTest
    {
        [Test]
        public void ReplaceMatchesReplacesEveryMatchAndLeavesTextWithoutOne()
        {
            // $0 in the replacement stands for the whole match, so "1" and "22" each get wrapped
            // in angle brackets. The second assert shows that text with no match comes back
            // unchanged.
            Assert.That(RegexMatcher.ReplaceMatches("a1b22c", "[0-9]+", "<$0>"), Is.EqualTo("a<1>b<22>c"));
            Assert.That(RegexMatcher.ReplaceMatches("abc", "[0-9]+", "#"), Is.EqualTo("abc"));
        }

        [Test]
        public void FileWriterAppendsOrCreatesAnew()
        {
            string path = Path.GetTempFileName();
            try
            {
                // The one-argument constructor starts the file anew and the append flag keeps
                // existing bytes: "ab" then "cd" gives "abcd", and a later non-append writer
                // leaves only "x".
                Write(new FileWriter(path), "ab");
                Write(new FileWriter(path, true), "cd");
                Assert.That(File.ReadAllText(path), Is.EqualTo("abcd"));
                Write(new FileWriter(path), "x");
                Assert.That(File.ReadAllText(path), Is.EqualTo("x"));
            }
            finally
            {
                File.Delete(path);
            }
        }

        /// <summary>
        /// Closes after each write so that the next writer and File.ReadAllText see the bytes.
        /// </summary>
        private static void Write(FileWriter writer, string text)
        {
            writer.Write(System.Text.Encoding.ASCII.GetBytes(text));
            writer.Close();
        }

        [Test]
        public void CertmgrArgsDecodeTheirBytesWithTheirCharset()
        {
            Assert.That(new CertmgrCertListEventArgs { _CertEncodedB = new byte[] { 0xE9 }, Charset = "iso-8859-1" }.CertEncoded, Is.EqualTo("é"));
            // With no Charset the two bytes decode as UTF-8 and give the same character as the
            // single Latin-1 byte above. With no bytes at all the property is null.
            Assert.That(new CertmgrCertListEventArgs { _CertEncodedB = new byte[] { 0xC3, 0xA9 } }.CertEncoded, Is.EqualTo("é"));
            Assert.That(new CertmgrCertListEventArgs().CertEncoded, Is.Null);
        }

        [Test]
        public void TheEnumeratorTransformsValuesButNotNull()
        {
            var seen = new List<object>();
            var table = new Hashtable { { "a", 2 }, { "b", null } };
            // The transform runs only for non-null values: seen records just 2, "a" maps to 20 and
            // "b" stays null.
            var e = new TransformedDictionaryEnumerator(table.GetEnumerator(), v => { seen.Add(v); return (int)v * 10; });
            var values = new Dictionary<object, object>();
            while (e.MoveNext()) values[e.Key] = ((DictionaryEntry)e.Current).Value;
            Assert.That(values["a"], Is.EqualTo(20));
            Assert.That(values["b"], Is.Null);
            Assert.That(seen, Is.EqualTo(new object[] { 2 }));
        }
    }
}
