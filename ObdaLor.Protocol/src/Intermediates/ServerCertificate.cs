namespace ObdaLor.Protocol.Intermediates
{
    /// <summary>
    /// The certificate the WebSocket server offers over TLS: a PFX file holding it with its private
    /// key, and the file's password.
    /// </summary>
    public class ServerCertificate
    {
        public ServerCertificate(string pfxFile, string password)
        {
            PfxFile = pfxFile;
            Password = password;
        }

        public string PfxFile { get; }

        public string Password { get; }
    }
}
