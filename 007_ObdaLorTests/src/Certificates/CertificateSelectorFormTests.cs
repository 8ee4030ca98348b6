namespace ObdaLor.Tests.Certificates
{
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
        }

        private sealed class NetworkingSelectorOwner : App.Networking.CertificateSelectorForm
        {
            public string ReloadPfx(string path)
            {
                SetSelectedCertificate(new App.Networking.CertificateEntry(2, path, CertificateSourceTests.Password, CertificateSourceTests.Subject));
                return GetSelectedCertificate().GetSubject();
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
    }
}
