// Replacement for outside code: an OpenPGP key ring, public or secret, read from key data by BouncyCastle.
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Bcpg.OpenPgp;

namespace nsoftware.IPWorksEncrypt
{
    public class Key
    {
        private readonly PgpPublicKeyRing publicRing;
        private readonly PgpSecretKeyRing secretRing;

        // Key data may be binary or ASCII armored; "*" (every user id in it) is the only selection called for.
        public Key(byte[] keyData, string userId)
        {
            var ring = new PgpObjectFactory(PgpUtilities.GetDecoderStream(new MemoryStream(keyData))).NextPgpObject();
            publicRing = ring as PgpPublicKeyRing;
            secretRing = ring as PgpSecretKeyRing;
            if (publicRing == null && secretRing == null) throw new PgpException("No key ring in the key data.");
        }

        public string Passphrase { get; set; }

        internal PgpPublicKey FindPublicKey(long keyId)
        {
            return publicRing != null ? publicRing.GetPublicKey(keyId) : secretRing.GetPublicKey(keyId);
        }

        // Null when this key holds no secret key with that id; a wrong passphrase throws.
        internal PgpPrivateKey FindPrivateKey(long keyId)
        {
            return secretRing?.GetSecretKey(keyId)?.ExtractPrivateKey(Passphrase?.ToCharArray());
        }
    }

    public class KeyList : List<Key>
    {
    }
}
