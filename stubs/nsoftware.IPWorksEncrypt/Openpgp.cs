// Replacement for outside code: OpenPGP decryption and signature verification of a file or stream, done by BouncyCastle.
using System.IO;
using System.Linq;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace nsoftware.IPWorksEncrypt
{
    public class Openpgp
    {
        private Stream inputStream;
        private Stream outputStream;
        private bool closeOutputStream = true;

        // The runtime licence belongs to the vendor's component; this replacement has none to check.
        public Openpgp(string runtimeLicense)
        {
        }

        public string InputFile { get; set; }

        public string OutputFile { get; set; }

        public KeyList Keys { get; } = new KeyList();

        public KeyList SignerKeys { get; } = new KeyList();

        public void Reset()
        {
            InputFile = null;
            OutputFile = null;
            inputStream = null;
            outputStream = null;
            closeOutputStream = true;
            Keys.Clear();
            SignerKeys.Clear();
        }

        // Only the setting the callers use: "CloseOutputStreamAfterProcess=true|false".
        public string Config(string configurationString)
        {
            // The name before '=' is not checked, so any configuration string sets the
            // close-output flag, and a string without '=' throws. The vendor component instead
            // applies the setting that is named, and, given a name alone, returns that setting's
            // current value.
            closeOutputStream = bool.Parse(configurationString.Split('=')[1]);
            return string.Empty;
        }

        public void SetInputStream(Stream stream)
        {
            inputStream = stream;
        }

        public void SetOutputStream(Stream stream)
        {
            outputStream = stream;
        }

        // Decrypts the input with a secret key from Keys and verifies its one-pass signature with a key from
        // SignerKeys; the plain text is written only when both succeed, every failure throws.
        public void DecryptAndVerifySignature()
        {
            var plain = new MemoryStream();
            var input = inputStream ?? File.OpenRead(InputFile);
            try
            {
                var encrypted = (PgpEncryptedDataList)new PgpObjectFactory(PgpUtilities.GetDecoderStream(input)).NextPgpObject();
                PgpPublicKeyEncryptedData data = null;
                PgpPrivateKey privateKey = null;
                foreach (var candidate in encrypted.GetEncryptedDataObjects().OfType<PgpPublicKeyEncryptedData>())
                {
                    privateKey = Keys.Select(k => k.FindPrivateKey(candidate.KeyId)).FirstOrDefault(p => p != null);
                    if (privateKey == null) continue;
                    data = candidate;
                    break;
                }

                if (data == null) throw new PgpException("No secret key in Keys for this message.");

                var factory = new PgpObjectFactory(data.GetDataStream(privateKey));
                var next = factory.NextPgpObject();
                if (next is PgpCompressedData compressed)
                {
                    factory = new PgpObjectFactory(compressed.GetDataStream());
                    next = factory.NextPgpObject();
                }

                var onePass = ((PgpOnePassSignatureList)next)[0];
                var signerKey = SignerKeys.Select(k => k.FindPublicKey(onePass.KeyId)).FirstOrDefault(p => p != null)
                    ?? throw new PgpException("The message is not signed by a key in SignerKeys.");
                onePass.InitVerify(signerKey);

                using (var literal = ((PgpLiteralData)factory.NextPgpObject()).GetInputStream())
                {
                    var buffer = new byte[4096];
                    int read;
                    while ((read = literal.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        onePass.Update(buffer, 0, read);
                        plain.Write(buffer, 0, read);
                    }
                }

                if (!onePass.Verify(((PgpSignatureList)factory.NextPgpObject())[0])) throw new PgpException("Bad signature.");
                if (data.IsIntegrityProtected() && !data.Verify()) throw new PgpException("Integrity check failed.");
            }
            finally
            {
                if (inputStream == null) input.Dispose();
            }

            if (outputStream == null)
            {
                File.WriteAllBytes(OutputFile, plain.ToArray());
                return;
            }

            plain.WriteTo(outputStream);
            outputStream.Flush();
            if (closeOutputStream) outputStream.Close();
        }
    }
}
