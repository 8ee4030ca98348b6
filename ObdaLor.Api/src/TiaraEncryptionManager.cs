/*
 * Decrypts PGP-encrypted log data and checks its signature, either from one file to another or
 * from one stream to another, using the IPWorks Encrypt Openpgp component. A single lazily created
 * instance owns one Openpgp object. Both decrypt methods share that object under a lock, so their
 * calls run one at a time. Each call resets the component and loads a passphrase-protected private
 * key and the sender's public key from resources embedded in this assembly. Failures while loading
 * keys or decrypting are returned as a false result instead of an exception. Creating the instance
 * first hooks an assembly resolver that serves libraries from embedded resources.
 */
using nsoftware.IPWorksEncrypt;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace ObdaLor.Api
{
    /// <summary>
    /// The debugger steps over this class's members instead of stopping inside them.
    /// </summary>
    [DebuggerStepThrough]
    public class TiaraEncryptionManager
    {
        private static readonly string KEY = "YOUR_IPWORKS_RUNTIME_LICENSE";

        private static readonly string KeyPass = "YOUR_KEY_PASSPHRASE";
        /// <summary>
        /// These two names are manifest resource names inside this assembly, not paths on disk, and
        /// both are read again on every decrypt call.
        /// </summary>
        private static readonly string PrivateKeyFileName = "ObdaLor.Api.Keys.Tiara_Logs.key.private.key";
        private static readonly string PublicKeyFileName = "ObdaLor.Api.Keys.Tiara.key.public.key";
        /// <summary>
        /// Marked volatile so the unlocked null check in Instance cannot see a reference to a
        /// half-built object.
        /// </summary>
        private static volatile TiaraEncryptionManager instance;
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// One component is shared by every call, so the input, output and keys set by one call
        /// stay in place until the next Reset; this is why each decrypt method locks on it.
        /// </summary>
        private readonly Openpgp openPgp;

        private TiaraEncryptionManager()
        {
            openPgp = new Openpgp(KEY);
        }

        public static TiaraEncryptionManager Instance
        {
            get
            {
                // The outer check skips the lock once the instance exists. The inner check stops
                // two threads that both saw null from each building an instance and each
                // subscribing the resolver.
                if (instance == null)
                    lock (SyncRoot)
                    {
                        if (instance == null)
                        {
                            // Workaround for .net 4.6.2 managed dlls
                            AppDomain.CurrentDomain.AssemblyResolve += ResolveServerAssemblies;
                            // The resolver is subscribed before the constructor runs, so it is
                            // already in place when Openpgp is first created, and it is added only
                            // once per process.
                            instance = new TiaraEncryptionManager();
                        }
                    }

                return instance;
            }
        }

        /// <summary>
        /// Runs synchronously inside the lock and returns an already completed task. It returns
        /// false for an empty name, a missing or empty key resource, a key the component rejects,
        /// or a failed decrypt or signature check.
        /// </summary>
        public Task<bool> DecryptLogFileAsync(string encFilename, string decFilename)
        {
            if (string.IsNullOrEmpty(encFilename) || string.IsNullOrEmpty(decFilename)) return Task.FromResult(false);

            lock (openPgp)
            {
                // Reset clears the input, output, keys and signer keys left by the previous call;
                // without it keys from earlier calls would pile up. The shared Openpgp instance is
                // locked, so concurrent calls on Instance do not overwrite each other's settings.
                openPgp.Reset();

                openPgp.InputFile = encFilename;
                openPgp.OutputFile = decFilename;

                Key privateKey = null;
                Key senderPublicKey = null;

                byte[] privateKeyData = null;
                byte[] publicKeyData = null;
                try
                {
                    using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(PrivateKeyFileName))
                    {
                        if (s == null) return Task.FromResult(false);

                        privateKeyData = new byte[s.Length];
                        var result = s.Read(privateKeyData, 0, (int)s.Length);

                        if (result == 0) return Task.FromResult(false);
                    }
                }
                catch (Exception)
                {
                    return Task.FromResult(false);
                }

                try
                {
                    // The passphrase is attached to the key object so the component can unlock the
                    // private key when it decrypts.
                    privateKey = new Key(privateKeyData, "*")
                    {
                        Passphrase = KeyPass
                    };
                }
                catch (Exception)
                {
                    return Task.FromResult(false);
                }

                try
                {
                    using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(PublicKeyFileName))
                    {
                        if (s == null) return Task.FromResult(false);

                        publicKeyData = new byte[s.Length];
                        var result = s.Read(publicKeyData, 0, (int)s.Length);

                        if (result == 0) return Task.FromResult(false);
                    }
                }
                catch (Exception)
                {
                    return Task.FromResult(false);
                }

                try
                {
                    senderPublicKey = new Key(publicKeyData, "*");
                }
                catch (Exception)
                {
                    return Task.FromResult(false);
                }

                // After Reset these are the only keys present. The sender's public key verifies
                // the signature, and the private key decrypts the data.
                openPgp.SignerKeys.Add(senderPublicKey);
                openPgp.Keys.Add(privateKey);

                try
                {
                    openPgp.DecryptAndVerifySignature();
                }
                catch (Exception)
                {
                    return Task.FromResult(false);
                }

                // True is returned only when DecryptAndVerifySignature finished without throwing.
                return Task.FromResult(true);
            }
        }

        /// <summary>
        /// Works like DecryptLogFileAsync but on caller-owned streams. It checks readability and
        /// writability before taking the lock, so an unusable stream never blocks other callers.
        /// </summary>
        public Task<bool> DecryptLogStreamAsync(Stream encStream, Stream decStream)
        {
            if (encStream == null || decStream == null || !encStream.CanRead || !decStream.CanWrite) return Task.FromResult(false);

            lock (openPgp)
            {
                openPgp.Reset();

                // Keeps decStream open after processing, so the caller can still read or rewind
                // the decrypted output, and the caller stays responsible for disposing it.
                openPgp.Config("CloseOutputStreamAfterProcess=false");
                openPgp.SetInputStream(encStream);
                openPgp.SetOutputStream(decStream);

                Key privateKey = null;
                Key senderPublicKey = null;

                byte[] privateKeyData = null;
                byte[] publicKeyData = null;
                try
                {
                    using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(PrivateKeyFileName))
                    {
                        if (s == null) return Task.FromResult(false);

                        privateKeyData = new byte[s.Length];
                        var result = s.Read(privateKeyData, 0, (int)s.Length);

                        if (result == 0) return Task.FromResult(false);
                    }
                }
                catch (Exception)
                {
                    return Task.FromResult(false);
                }

                try
                {
                    privateKey = new Key(privateKeyData, "*")
                    {
                        Passphrase = KeyPass
                    };
                }
                catch (Exception)
                {
                    return Task.FromResult(false);
                }

                try
                {
                    using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream(PublicKeyFileName))
                    {
                        if (s == null) return Task.FromResult(false);

                        publicKeyData = new byte[s.Length];
                        var result = s.Read(publicKeyData, 0, (int)s.Length);

                        if (result == 0) return Task.FromResult(false);
                    }
                }
                catch (Exception)
                {
                    return Task.FromResult(false);
                }

                try
                {
                    senderPublicKey = new Key(publicKeyData, "*");
                }
                catch (Exception)
                {
                    return Task.FromResult(false);
                }

                openPgp.SignerKeys.Add(senderPublicKey);
                openPgp.Keys.Add(privateKey);

                try
                {
                    openPgp.DecryptAndVerifySignature();
                }
                catch (Exception)
                {
                    return Task.FromResult(false);
                }

                return Task.FromResult(true);
            }
        }

        // Workaround for .net 4.6.2 managed dlls
        private static Assembly ResolveServerAssemblies(object sender, ResolveEventArgs args)
        {
            // A request for "Foo, Version=..." maps to the embedded resource
            // "ObdaLor.Api.Libs.Foo.dll"; returning null leaves the load failure to the runtime.
            var resourceName = "ObdaLor.Api.Libs." + new AssemblyName(args.Name).Name + ".dll";
            // The whole resource is read into memory and loaded from bytes, so the library needs
            // no file on disk.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null) return null;
                var block = new byte[stream.Length];
                stream.Read(block, 0, block.Length);
                return Assembly.Load(block);
            }
        }
    }
}
