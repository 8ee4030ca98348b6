/*
 * Listens for TCP connections on a fixed port at the address passed to Start, optionally wraps
 * each one in a server-side TLS stream, and raises ClientConnected with a TiaraClient holding the
 * socket and its stream. Start runs a background accept loop, and each accepted socket gets its
 * own background thread for the TLS handshake. Stop closes the listener, and the blocked accept
 * then throws, which ends the loop. A connection that fails to open is traced and its socket
 * closed.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using ObdaLor.Protocol.Utility;

namespace ObdaLor.Protocol.Communication
{
    /// <summary>
    /// TCP listener on the address Start is given, plain or TLS through SslStream.
    /// </summary>
    public class TiaraTcpCommunicationLayer : ITiaraCommunicationLayer
    {
        private readonly int port;
        private readonly bool secure;
        private readonly X509Certificate serverCert;
        private readonly TiaraSslProtocols protocol;
        /// <summary>
        /// Milliseconds, because it is assigned to SslStream.ReadTimeout and WriteTimeout; it
        /// limits only the TLS handshake.
        /// </summary>
        private readonly int connectTimeout;
        private readonly RemoteCertificateValidationCallback userCertificateValidationCallback;
        private readonly LocalCertificateSelectionCallback userCertificateSelectionCallback;
        private TcpListener listener;

        public event Action<TiaraClient> ClientConnected;

        /// <summary>
        /// Plain TCP with no TLS, so no certificate, protocol, timeout or callbacks are needed.
        /// </summary>
        public TiaraTcpCommunicationLayer(int port)
            : this(port, false, null, TiaraSslProtocols.None, 0, null, null)
        {
        }

        public TiaraTcpCommunicationLayer(int port, bool secure, X509Certificate serverCert, TiaraSslProtocols protocol, int connectTimeout, RemoteCertificateValidationCallback userCertificateValidationCallback, LocalCertificateSelectionCallback userCertificateSelectionCallback)
        {
            this.port = port;
            this.secure = secure;
            this.serverCert = serverCert;
            this.protocol = protocol;
            this.connectTimeout = connectTimeout;
            this.userCertificateValidationCallback = userCertificateValidationCallback;
            this.userCertificateSelectionCallback = userCertificateSelectionCallback;
        }

        public void Start(IPAddress listenAddress)
        {
            var tcpListener = new TcpListener(listenAddress, port);
            tcpListener.Start();
            // Stop uses this field, so calling Stop before Start does nothing.
            listener = tcpListener;
            // The loop takes the local listener, so it holds on to the instance it was started
            // with.
            new Thread(() => Accept(tcpListener)) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener?.Stop();
        }

        private void Accept(TcpListener tcpListener)
        {
            while (true)
            {
                TcpClient tcpClient;
                try
                {
                    tcpClient = tcpListener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    // Stop closes the listener, which ends this loop.
                    return;
                }
                // The handshake runs on its own thread so a slow client cannot hold up further
                // accepts.
                new Thread(() => Open(tcpClient)) { IsBackground = true }.Start();
            }
        }

        private void Open(TcpClient tcpClient)
        {
            try
            {
                Stream stream = tcpClient.GetStream();
                if (secure)
                {
                    var sslStream = new SslStream(stream, false, userCertificateValidationCallback, userCertificateSelectionCallback);
                    // The handshake is bounded by the connect timeout; 0 means no bound.
                    sslStream.ReadTimeout = sslStream.WriteTimeout = connectTimeout > 0 ? connectTimeout : Timeout.Infinite;
                    // A client certificate is requested only when a validation callback was given;
                    // the final false turns off certificate revocation checking.
                    sslStream.AuthenticateAsServer(serverCert, userCertificateValidationCallback != null, ToSslProtocols(protocol), false);
                    // After the handshake the limits are lifted, so later reads on the connection
                    // can wait indefinitely.
                    sslStream.ReadTimeout = sslStream.WriteTimeout = Timeout.Infinite;
                    stream = sslStream;
                }
                // If a ClientConnected handler throws, the catch below closes the socket.
                ClientConnected?.Invoke(new TiaraClient(tcpClient, stream));
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, "Unable to open connection, Exception: " + ex.Message);
                tcpClient.Close();
            }
        }

        /// <summary>
        /// TiaraSslProtocols.None and any value not listed map to SslProtocols.None, which lets the
        /// operating system pick its default protocols.
        /// </summary>
        private static SslProtocols ToSslProtocols(TiaraSslProtocols sslProtocol)
        {
            switch (sslProtocol)
            {
                case TiaraSslProtocols.SSLv3:
                    return SslProtocols.Ssl3;
                case TiaraSslProtocols.TLSv1_0:
                    return SslProtocols.Tls;
                case TiaraSslProtocols.TLSv1_1:
                    return SslProtocols.Tls11;
                case TiaraSslProtocols.TLSv1_2:
                    return SslProtocols.Tls12;
                default:
                    return SslProtocols.None;
            }
        }
    }
}
