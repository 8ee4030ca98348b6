/*
 * Loads one certificate or key from the location its constructor names and keeps the result in
 * fields read through the getters. The constructor runs Load at once, which picks a reader by
 * store type: system or PFX stores, certificate files or text, PEM key files, SSH public keys and
 * PuTTY key files. Certificates pass through SetCertificate, which fills subject, issuer, expiry
 * and a PEM copy. The key readers fill privateKey and encoded themselves. PuTTY files are
 * decrypted and their MAC checked here, so a wrong password fails while the entry is being built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;

namespace CertificateSelector {
  /// <summary>
  /// A certificate or key named by where it is kept (store type, store, password, subject) and loaded
  /// from there. Store types: 0 user store, 1 machine store, 2 PFX file, 6 PEM key file,
  /// 8 certificate file, 9 certificate text, 10 SSH public key text, 13 SSH public key file,
  /// 14 PuTTY key file. Subject "*" takes the first certificate. A bad source or password throws.
  /// </summary>
  internal class CertificateEntry {
    /// <summary>
    /// Matches one whole PEM block. The backreference makes the END label equal the BEGIN label,
    /// group 1 holds that label, and Singleline lets the lazy body span lines.
    /// </summary>
    private static readonly Regex pemBlock = new Regex("-----BEGIN ([A-Z0-9 ]+)-----.*?-----END \\1-----", RegexOptions.Singleline);
    private int storeType;
    private byte[] store;
    private string storePassword;
    private string subject;
    private string issuer = "";
    private string expirationDate = "";
    private string privateKey = "";
    /// <summary>
    /// Starts empty so that GetEncoded returns an array even when Load fills nothing.
    /// </summary>
    private byte[] encoded = new byte[0];

    public CertificateEntry(int storeType, byte[] store, string storePassword, string subject) {
      this.storeType = storeType;
      this.store = store;
      this.storePassword = storePassword;
      this.subject = subject;
      // Loading inside the constructor means a bad source throws before any entry exists.
      Load();
    }

    public CertificateEntry(int storeType, string store, string storePassword, string subject) : this(storeType, ByteCodec.ToBytes(store), storePassword, subject) {}

    /// <summary>Certificate text or DER data, as pasted.</summary>
    public CertificateEntry(byte[] encoded) : this(9, encoded, "", "*") {}

    /// <summary>A .cer/.der certificate file.</summary>
    public CertificateEntry(string certificateFile) : this(8, certificateFile, "", "*") {}

    public int GetStoreType() { return storeType; }
    public byte[] GetStore() { return store; }
    public string GetStorePassword() { return storePassword; }
    public string GetSubject() { return subject; }
    public string GetIssuer() { return issuer; }
    /// <summary>Expiry as "dd-MMM-yyyy HH:mm:ss" in the invariant culture; "" for a bare key.</summary>
    public string GetExpirationDate() { return expirationDate; }
    /// <summary>Private key text as the key file holds it; "" when there is none.</summary>
    public string GetPrivateKey() { return privateKey; }
    /// <summary>Certificate (PEM) or public key text as bytes; empty, never null.</summary>
    public byte[] GetEncoded() { return encoded; }

    private void Load() {
      // Most store types hold a path or key text, so the bytes are also read as text. Stores 0 to
      // 2 and 9 use the raw bytes instead.
      string text = ByteCodec.ToText(store);
      // A store type not listed here loads nothing and leaves every field at its default, without
      // throwing.
      switch(storeType) {
        case 0:
        case 1:
        case 2:
          X509Certificate2Collection certs = StoreSession.OpenCertificates(storeType, store, storePassword);
          foreach(X509Certificate2 c in certs) {
            // The first certificate whose subject matches wins, and "*" takes the first one the
            // collection yields. If none matches, the loop ends and the throw below runs.
            if(subject == "*" || ByteCodec.AreEqual(subject, c.Subject)) {
              SetCertificate(c);
              return;
            }
          }
          throw new CryptographicException("Certificate not found: " + subject);
        case 6:
          LoadPem(File.ReadAllText(text));
          break;
        case 8:
          SetCertificate(ReadCertificate(File.ReadAllBytes(text)));
          break;
        case 9:
          SetCertificate(ReadCertificate(store));
          break;
        case 10:
          encoded = ByteCodec.ToBytes(SshPublicKey(text));
          break;
        case 13:
          encoded = ByteCodec.ToBytes(SshPublicKey(File.ReadAllText(text)));
          break;
        case 14:
          LoadPpk(File.ReadAllText(text));
          break;
      }
    }

    private void SetCertificate(X509Certificate2 cert) {
      subject = cert.Subject;
      issuer = cert.Issuer;
      expirationDate = cert.NotAfter.ToString("dd-MMM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
      // Rewraps the DER bytes as PEM, with the base64 broken into 76-character lines.
      encoded = ByteCodec.ToBytes("-----BEGIN CERTIFICATE-----\r\n" + Convert.ToBase64String(cert.RawData, Base64FormattingOptions.InsertLineBreaks) + "\r\n-----END CERTIFICATE-----");
    }

    /// <summary>A certificate from PEM text, bare Base64 or DER.</summary>
    private static X509Certificate2 ReadCertificate(byte[] data) {
      // Encoding.ASCII turns bytes above 127 into '?', which the base64 pattern rejects. So DER
      // usually fails both text checks and reaches the last constructor.
      string text = Encoding.ASCII.GetString(data).Trim();
      Match m = pemBlock.Match(text);
      if(m.Success) {
        return new X509Certificate2(PemBody(m.Value));
      }
      if(Regex.IsMatch(text, "^[A-Za-z0-9+/=\\s]+$")) {
        return new X509Certificate2(Convert.FromBase64String(text));
      }
      return new X509Certificate2(data);
    }

    private static byte[] PemBody(string block) {
      string[] lines = block.Split('\n');
      return Convert.FromBase64String(string.Join("", lines, 1, lines.Length - 2));
    }

    /// <summary>Reads every PEM object (decrypting keys with the password), keeping the key and certificate text.</summary>
    private void LoadPem(string text) {
      // The PemReader asks the PasswordFinder for the password only when it meets an encrypted
      // object.
      PemReader reader = new PemReader(new StringReader(text), new PasswordFinder(storePassword));
      object item;
      while((item = reader.ReadObject()) != null) {
        // An empty expirationDate stands for "no certificate yet", so only the first certificate
        // in the file sets the fields.
        if(item is Org.BouncyCastle.X509.X509Certificate && expirationDate.Length == 0) {
          SetCertificate(new X509Certificate2(((Org.BouncyCastle.X509.X509Certificate) item).GetEncoded()));
        }
      }
      StringBuilder keys = new StringBuilder(), others = new StringBuilder();
      // A second pass over the raw text sends blocks whose label ends in "PRIVATE KEY" to keys and
      // all other blocks to others, with line endings made CRLF.
      foreach(Match m in pemBlock.Matches(text)) {
        (m.Groups[1].Value.EndsWith("PRIVATE KEY") ? keys : others).Append(m.Value.Replace("\r", "").Replace("\n", "\r\n")).Append("\r\n");
      }
      if(keys.Length + others.Length == 0) {
        throw new CryptographicException("No PEM data found.");
      }
      privateKey = keys.ToString().TrimEnd();
      // When a certificate was found, encoded keeps its PEM copy. Otherwise it takes the non-key
      // blocks, such as a public key.
      if(expirationDate.Length == 0) {
        encoded = ByteCodec.ToBytes(others.ToString().TrimEnd());
      }
    }

    private sealed class PasswordFinder : IPasswordFinder {
      private string password;
      public PasswordFinder(string password) { this.password = password; }
      public char[] GetPassword() { return password.ToCharArray(); }
    }

    /// <summary>An OpenSSH one-line or RFC 4716 public key, given back as one OpenSSH line.</summary>
    private static string SshPublicKey(string text) {
      text = text.Trim();
      string data, comment = "";
      // In RFC 4716 form, header lines contain ':' and a trailing backslash carries a header onto
      // the next line. The header flag skips those continuation lines, and the Comment value loses
      // its quotes.
      if(text.StartsWith("---- BEGIN SSH2 PUBLIC KEY ----")) {
        StringBuilder body = new StringBuilder();
        bool header = false;
        foreach(string raw in text.Split('\n')) {
          string line = raw.Trim();
          if(line.StartsWith("----")) continue;
          if(header || line.Contains(":")) {
            if(line.StartsWith("Comment:")) comment = line.Substring(8).Trim().Trim('"');
            header = line.EndsWith("\\");
            continue;
          }
          body.Append(line);
        }
        data = body.ToString();
      }
      else {
        // Splitting into at most three parts keeps a comment with spaces whole. For example,
        // "ssh-ed25519 AAAA... my key" gives the comment "my key".
        string[] parts = text.Split(new char[] { ' ', '\t' }, 3, StringSplitOptions.RemoveEmptyEntries);
        if(parts.Length < 2) throw new FormatException("Not an SSH public key.");
        data = parts[1];
        if(parts.Length > 2) comment = parts[2];
      }
      byte[] blob = Convert.FromBase64String(data);
      // The blob opens with the big-endian length of the algorithm name. A blob shorter than 4
      // bytes gives -1, which fails the check below.
      int len = blob.Length < 4 ? -1 : (blob[0] << 24) | (blob[1] << 16) | (blob[2] << 8) | blob[3];
      // In one-line form, the first word must equal the name stored in the blob. For example,
      // "ssh-rsa" needs a blob starting 00 00 00 07 "ssh-rsa". RFC 4716 text has no leading name,
      // so it skips this test.
      if(len <= 0 || len > blob.Length - 4 || (!text.StartsWith("----") && !text.StartsWith(Encoding.ASCII.GetString(blob, 4, len) + " "))) {
        throw new FormatException("Not an SSH public key.");
      }
      // Both forms come back as "name base64" plus an optional comment.
      return Encoding.ASCII.GetString(blob, 4, len) + " " + data + (comment.Length > 0 ? " " + comment : "");
    }

    /// <summary>A PuTTY key file (version 2 or 3): decrypts the private part and checks its MAC, so a wrong password throws.</summary>
    private void LoadPpk(string text) {
      Dictionary<string, string> fields = new Dictionary<string, string>();
      string[] lines = text.Replace("\r", "").Split('\n');
      for(int i = 0; i < lines.Length; i++) {
        int colon = lines[i].IndexOf(": ");
        if(colon < 0) continue;
        string key = lines[i].Substring(0, colon), value = lines[i].Substring(colon + 2);
        // A "-Lines" field gives a count of base64 lines that follow. "Public-Lines: 2" joins the
        // next two lines into one value and skips past them.
        if(key.EndsWith("-Lines")) {
          int count = int.Parse(value, CultureInfo.InvariantCulture);
          value = string.Join("", lines, i + 1, count);
          i += count;
        }
        fields[key] = value;
      }
      int version = fields.ContainsKey("PuTTY-User-Key-File-3") ? 3 : fields.ContainsKey("PuTTY-User-Key-File-2") ? 2 : 0;
      if(version == 0) throw new FormatException("Not a PuTTY key file.");
      // A missing field makes the dictionary indexer throw KeyNotFoundException.
      string algorithm = fields["PuTTY-User-Key-File-" + version], encryption = fields["Encryption"], comment = fields["Comment"];
      byte[] publicBlob = Convert.FromBase64String(fields["Public-Lines"]);
      byte[] privateBlob = Convert.FromBase64String(fields["Private-Lines"]);
      bool encrypted = encryption == "aes256-cbc";
      if(!encrypted && encryption != "none") throw new FormatException("Unsupported PuTTY key encryption " + encryption + ".");
      // An unencrypted file derives its keys from an empty password.
      byte[] password = Encoding.UTF8.GetBytes(encrypted ? storePassword : "");
      byte[] cipherKey = new byte[32], iv = new byte[16];
      HMAC mac;
      if(version == 3) {
        byte[] macKey = new byte[0];
        if(encrypted) {
          // Any derivation name other than Argon2d or Argon2i is treated as Argon2id.
          int type = fields["Key-Derivation"] == "Argon2d" ? Argon2Parameters.Argon2d : fields["Key-Derivation"] == "Argon2i" ? Argon2Parameters.Argon2i : Argon2Parameters.Argon2id;
          Argon2BytesGenerator argon = new Argon2BytesGenerator();
          argon.Init(new Argon2Parameters.Builder(type).WithVersion(Argon2Parameters.Version13).WithSalt(FromHex(fields["Argon2-Salt"]))
            .WithMemoryAsKB(int.Parse(fields["Argon2-Memory"])).WithIterations(int.Parse(fields["Argon2-Passes"])).WithParallelism(int.Parse(fields["Argon2-Parallelism"])).Build());
          // The 80 derived bytes are split: 0–31 form the AES key, 32–47 the IV and 48–79 the HMAC
          // key.
          byte[] derived = new byte[80];
          argon.GenerateBytes(password, derived);
          Array.Copy(derived, 0, cipherKey, 0, 32);
          Array.Copy(derived, 32, iv, 0, 16);
          macKey = new byte[32];
          Array.Copy(derived, 48, macKey, 0, 32);
        }
        // An unencrypted version 3 file is checked with an HMAC whose key is empty.
        mac = new HMACSHA256(macKey);
      }
      else {
        using(SHA1 sha = SHA1.Create()) {
          // Version 2 builds the AES key from SHA-1 of a 4-byte counter followed by the password.
          // Round 0 gives 20 bytes and round 1 adds Math.Min(20, 12) = 12 bytes, for 32 in all.
          // The IV stays all zeros.
          for(int i = 0; i < 2; i++) {
            byte[] round = sha.ComputeHash(Concat(new byte[] { 0, 0, 0, (byte) i }, password));
            Array.Copy(round, 0, cipherKey, i * 20, Math.Min(20, 32 - i * 20));
          }
          mac = new HMACSHA1(sha.ComputeHash(Concat(Encoding.ASCII.GetBytes("putty-private-key-file-mac-key"), password)));
        }
      }
      if(encrypted) {
        using(Aes aes = Aes.Create()) {
          aes.Mode = CipherMode.CBC;
          // No padding is stripped, so the decrypted blob keeps its full length, which the MAC
          // covers.
          aes.Padding = PaddingMode.None;
          privateBlob = aes.CreateDecryptor(cipherKey, iv).TransformFinalBlock(privateBlob, 0, privateBlob.Length);
        }
      }
      // The MAC covers five length-prefixed strings, including the decrypted private blob. A wrong
      // password yields wrong keys and therefore a mismatch.
      byte[] macData = Concat(SshString(Encoding.ASCII.GetBytes(algorithm)), SshString(Encoding.ASCII.GetBytes(encryption)),
        SshString(Encoding.UTF8.GetBytes(comment)), SshString(publicBlob), SshString(privateBlob));
      if(!string.Equals(ToHex(mac.ComputeHash(macData)), fields["Private-MAC"], StringComparison.OrdinalIgnoreCase)) {
        throw new CryptographicException(encrypted ? "Wrong password for the PuTTY key file." : "The PuTTY key file is corrupt.");
      }
      // The private key kept is the whole file text, with CRLF line endings.
      privateKey = text.Trim().Replace("\r", "").Replace("\n", "\r\n");
      encoded = ByteCodec.ToBytes(algorithm + " " + Convert.ToBase64String(publicBlob) + (comment.Length > 0 ? " " + comment : ""));
    }

    private static byte[] SshString(byte[] data) {
      // Prefixes the 4-byte big-endian length. For example, "ssh-rsa" becomes 00 00 00 07 followed
      // by its seven bytes.
      return Concat(new byte[] { (byte) (data.Length >> 24), (byte) (data.Length >> 16), (byte) (data.Length >> 8), (byte) data.Length }, data);
    }

    private static byte[] Concat(params byte[][] parts) {
      MemoryStream all = new MemoryStream();
      foreach(byte[] part in parts) {
        all.Write(part, 0, part.Length);
      }
      return all.ToArray();
    }

    private static byte[] FromHex(string hex) {
      // Reads two hex digits per byte, so an odd last digit is ignored: "0a1" gives one byte,
      // 0x0A.
      byte[] bytes = new byte[hex.Length / 2];
      for(int i = 0; i < bytes.Length; i++) {
        bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
      }
      return bytes;
    }

    private static string ToHex(byte[] bytes) {
      // Gives uppercase hex without dashes: {0x0A, 0xFF} gives "0AFF", which is compared
      // case-insensitively to the file's MAC.
      return BitConverter.ToString(bytes).Replace("-", "");
    }
  }
}
