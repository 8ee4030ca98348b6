namespace ObdaLor.Tests.Certificates
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography.X509Certificates;
    using NUnit.Framework;

    /// <summary>Both dialogs, played by an owner that reaches the selection through the protected members.</summary>
    [TestFixture]
    public class CertificateSelectorFormTests
    {
        private sealed class SelectorOwner : CertificateSelector.CertificateSelectorForm
        {
            public string ReloadPfx(string path)
            {
                ShowEntry(new CertificateSelector.CertificateEntry(2, path, CertificateSourceTests.Password, CertificateSourceTests.Subject));
                return CurrentEntry().GetSubject();
            }

            public string ReloadUserStoreEntry(string store)
            {
                ShowEntry(new CertificateSelector.CertificateEntry(0, store, "", CertificateSourceTests.Subject));
                return CertificateSelector.ByteCodec.ToText(CurrentEntry().GetStore());
            }
        }

        private sealed class NetworkingSelectorOwner : App.Networking.CertificateSelectorForm
        {
            public string ReloadPfx(string path)
            {
                SetSelectedCertificate(new App.Networking.CertificateEntry(2, path, CertificateSourceTests.Password, CertificateSourceTests.Subject));
                return GetSelectedCertificate().GetSubject();
            }

            public string ReloadUserStoreEntry(string store)
            {
                SetSelectedCertificate(new App.Networking.CertificateEntry(0, store, "", CertificateSourceTests.Subject));
                return App.Networking.CertificateHelper.ToText(GetSelectedCertificate().GetStore());
            }
        }

        [Test]
        public void CertificateSelectorReloadsAPfxAndReturnsItsCertificate()
        {
            using (var form = new SelectorOwner())
            {
                Assert.That(form.ReloadPfx(CertificateSourceTests.DataFile("test.pfx")), Is.EqualTo(CertificateSourceTests.Subject));
            }
        }

        [Test]
        public void NetworkingSelectorReloadsAPfxAndReturnsItsCertificate()
        {
            using (var form = new NetworkingSelectorOwner())
            {
                Assert.That(form.ReloadPfx(CertificateSourceTests.DataFile("test.pfx")), Is.EqualTo(CertificateSourceTests.Subject));
            }
        }

        [Test]
        public void BothSelectorsReloadAUserStoreEntryFromItsOwnStore()
        {
            // The same certificate in the first store the dialog lists ("My") and in a later one.
            var certificate = new X509Certificate2(CertificateSourceTests.DataFile("test.pfx"), CertificateSourceTests.Password);
            var names = new[] { "My", "TrustedPeople" };
            var created = new List<string>();
            foreach (var name in names)
            {
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certs", name);
                if (!Directory.Exists(folder)) created.Add(folder);
                using (var store = new X509Store(name, StoreLocation.CurrentUser))
                {
                    store.Open(OpenFlags.ReadWrite);
                    store.Add(certificate);
                }
            }
            try
            {
                using (var form = new NetworkingSelectorOwner())
                {
                    Assert.That(form.ReloadUserStoreEntry("TrustedPeople"), Is.EqualTo("TrustedPeople"));
                }
                using (var form = new SelectorOwner())
                {
                    Assert.That(form.ReloadUserStoreEntry("TrustedPeople"), Is.EqualTo("TrustedPeople"));
                }
            }
            finally
            {
                foreach (var name in names)
                {
                    using (var store = new X509Store(name, StoreLocation.CurrentUser))
                    {
                        store.Open(OpenFlags.ReadWrite);
                        store.Remove(certificate);
                    }
                }
                // Stores the test made go with it.
                created.ForEach(folder => Directory.Delete(folder, true));
            }
        }
    }
}
