namespace ObdaLor.Tests.Certificates
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using CertificateSelector;
    using NUnit.Framework;

    [TestFixture]
    public class CertificateSourceTests
    {
        internal const string Subject = "CN=ObdaLor Test Certificate";
        internal const string Password = "right-pass";
        private const string SshKey = "ssh-ed25519 AAAAC3NzaC1lZDI1NTE5AAAAIKs78EaNnVYd7uMaCSQD1WSNU0q0XxGLGytP/FZ1TQSO obdalor-test-key";

        internal static string DataFile(string name)
        {
            return Path.Combine(TestContext.CurrentContext.TestDirectory, "data", "Certificates", name);
        }

        private sealed class Listing : ICertificateCallbacks
        {
            public readonly List<string> Subjects = new List<string>();
            public bool HasPrivateKey;
            public void FireCertChain(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, int trustStatus, int trustInfo) { }
            public void FireCertList(byte[] certEncoded, string certSubject, string certIssuer, string certSerialNumber, bool hasPrivateKey)
            {
                Subjects.Add(certSubject);
                HasPrivateKey = hasPrivateKey;
            }
            public void FireKeyList(string keyContainer, int keyType, string algId, int keyLen) { }
            public void FireError(int errorCode, string description) { }
            public void FireStoreList(string storeName) { }
        }

        private static StoreSession PfxSession(Listing listing, string password)
        {
            var session = new StoreSession(null, listing);
            session.SetStoreType(2);
            session.SetStorePassword(password);
            session.SetStore(ByteCodec.ToBytes(DataFile("test.pfx")));
            return session;
        }

        [Test]
        public void PfxWithRightPasswordListsItsCertificate()
        {
            var listing = new Listing();
            PfxSession(listing, Password).ListCertificates();
            Assert.That(listing.Subjects, Is.EqualTo(new[] { Subject }));
            Assert.That(listing.HasPrivateKey, Is.True);
        }

        [Test]
        public void PfxWithWrongPasswordThrowsAndListsNothing()
        {
            var listing = new Listing();
            Assert.That(() => PfxSession(listing, "wrong-pass").ListCertificates(), Throws.InstanceOf<CryptographicException>());
            Assert.That(listing.Subjects, Is.Empty);
        }

        [Test]
        public void UserStoreListsTheCertificatesItHolds()
        {
            // A store of the test's own name in the current user's location, so no store of the machine changes.
            var name = "ObdaLorTest" + Guid.NewGuid().ToString("N");
            var certificate = new X509Certificate2(DataFile("test.pfx"), Password);
            var store = new X509Store(name, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            try
            {
                var listing = new Listing();
                var session = new StoreSession(null, listing);
                session.SetStore(ByteCodec.ToBytes(name));
                session.ListCertificates();
                Assert.That(listing.Subjects, Is.EqualTo(new[] { Subject }));
            }
            finally
            {
                store.Remove(certificate);
                store.Close();
                // Mono keeps a user store as a folder of its own; the test's store goes with it.
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certs", name);
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Test]
        public void PemKeyOpensWithItsPasswordOnly()
        {
            var entry = new CertificateEntry(6, DataFile("test-key.pem"), Password, "*");
            Assert.That(entry.GetPrivateKey(), Does.StartWith("-----BEGIN ENCRYPTED PRIVATE KEY-----"));
            Assert.That(entry.GetSubject(), Is.EqualTo(Subject));
            Assert.That(() => new CertificateEntry(6, DataFile("test-key.pem"), "wrong-pass", "*"), Throws.Exception);
        }

        [TestCase("test.ppk")]
        [TestCase("test-v2.ppk")]
        public void PpkKeyOpensWithItsPasswordOnly(string file)
        {
            var entry = new CertificateEntry(14, DataFile(file), Password, "*");
            Assert.That(ByteCodec.ToText(entry.GetEncoded()), Is.EqualTo(SshKey));
            Assert.That(() => new CertificateEntry(14, DataFile(file), "wrong-pass", "*"), Throws.InstanceOf<CryptographicException>());
        }

        [Test]
        public void ExpiryIsEnglishDayMonthYearTimeWhateverTheCulture()
        {
            CultureInfo previous = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                string expiry = new CertificateEntry(2, DataFile("test.pfx"), Password, Subject).GetExpirationDate();
                Assert.That(expiry, Does.Match("^[0-9]{2}-[A-Z][a-z]{2}-[0-9]{4} [0-9]{2}:[0-9]{2}:[0-9]{2}$"));
                DateTime notAfter = new X509Certificate2(DataFile("test.pfx"), Password).NotAfter;
                Assert.That(DateTime.ParseExact(expiry, "dd-MMM-yyyy HH:mm:ss", CultureInfo.InvariantCulture), Is.EqualTo(notAfter));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }
    }
}
