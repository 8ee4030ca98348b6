/*
 * Defines the certificate manager's exception type and event-argument classes, then a WebSocket
 * server and a forwarding variant that relays each WebSocket client's traffic to a backend TCP
 * host. ForwardingServer builds one ForwardingConnection per accepted socket, and each connection
 * owns a ForwardingChannel to the backend. Client data flows through ForwardDataToHost into the
 * channel's Write, and backend data arrives in ForwardingChannel.ReceiveData and goes out through
 * ForwardDataToClient as binary frames. Server events reach a handler only when the owner object
 * passed to the constructor implements the matching handler interface; otherwise they are dropped.
 * Closing the client disconnects the backend, and a backend close closes an open client.
 */
using CertificateSelector;
using System;
using nsoftware.IPWorksWS;

namespace nsoftware.IPWorksWS {
    using System;

    using CertificateSelector;

/// <summary>
/// Exception type that adds no state; each constructor forwards unchanged to the matching
/// IPWorksWSException constructor.
/// </summary>
[System.Serializable]
public class IPWorksWSCertmgrException : IPWorksWSException
{
    public IPWorksWSCertmgrException() : base() {}
    public IPWorksWSCertmgrException(string msg) : base(msg) {}
    public IPWorksWSCertmgrException(string msg, System.Exception e) : base(msg, e) {}
    /// <summary>
    /// Protected constructor with SerializationInfo and StreamingContext, which the ISerializable
    /// pattern uses to rebuild the exception on deserialization.
    /// </summary>
    protected IPWorksWSCertmgrException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}
    [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
    public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
    { base.GetObjectData(info, context); }
    internal IPWorksWSCertmgrException(CertificateSelector.ErrorInfo e) : base(e) { }
}

/// <summary>
/// Read-only event data; the internal fields are filled by library code before the event is raised,
/// and the public properties only expose them.
/// </summary>
public class CertmgrCertChainEventArgs : System.EventArgs
{
    /// <summary>
    /// Character set used by CertEncoded to turn the raw bytes in CertEncodedB into text.
    /// </summary>
    internal string Charset = null;

    internal byte[] _CertEncodedB = null;
    public byte[] CertEncodedB { get{return _CertEncodedB;} }

    /// <summary>
    /// Decoded again on every read rather than cached, so a change to Charset shows up on the next
    /// access.
    /// </summary>
    public string CertEncoded { get {return CertificateSelector.EncodingHelper.Decode(CertEncodedB, Charset);} }

    internal string _CertSubject = null;
    public string CertSubject { get{return _CertSubject;} }

    internal string _CertIssuer = null;
    public string CertIssuer { get{return _CertIssuer;} }

    internal string _CertSerialNumber = null;
    public string CertSerialNumber { get{return _CertSerialNumber;} }

    /// <summary>
    /// Raw integer passed through as is; this class gives it no further meaning.
    /// </summary>
    internal int _TrustStatus = 0;
    public int TrustStatus { get{return _TrustStatus;} }

    internal int _TrustInfo = 0;
    public int TrustInfo { get{return _TrustInfo;} }

}
/// <summary>
/// Same shape as the chain event data, but carries HasPrivateKey instead of the trust values.
/// </summary>
public class CertmgrCertListEventArgs : System.EventArgs
{
    internal string Charset = null;

    internal byte[] _CertEncodedB = null;
    public byte[] CertEncodedB { get{return _CertEncodedB;} }

    public string CertEncoded { get {return CertificateSelector.EncodingHelper.Decode(CertEncodedB, Charset);} }

    internal string _CertSubject = null;
    public string CertSubject { get{return _CertSubject;} }

    internal string _CertIssuer = null;
    public string CertIssuer { get{return _CertIssuer;} }

    internal string _CertSerialNumber = null;
    public string CertSerialNumber { get{return _CertSerialNumber;} }

    internal bool _HasPrivateKey = false;
    public bool HasPrivateKey { get{return _HasPrivateKey;} }

}
/// <summary>
/// Event data for an error: a numeric code plus its text description.
/// </summary>
public class CertmgrErrorEventArgs : System.EventArgs
{
    internal string Charset = null;

    internal int _ErrorCode = 0;
    public int ErrorCode { get{return _ErrorCode;} }

    internal string _Description = null;
    public string Description { get{return _Description;} }

}
/// <summary>
/// Event data for one key entry; KeyType and KeyLen are plain integers and AlgId is text.
/// </summary>
public class CertmgrKeyListEventArgs : System.EventArgs
{
    internal string Charset = null;

    internal string _KeyContainer = null;
    public string KeyContainer { get{return _KeyContainer;} }

    internal int _KeyType = 0;
    public int KeyType { get{return _KeyType;} }

    internal string _AlgId = null;
    public string AlgId { get{return _AlgId;} }

    internal int _KeyLen = 0;
    public int KeyLen { get{return _KeyLen;} }

}
/// <summary>
/// Event data carrying only the name of one certificate store.
/// </summary>
public class CertmgrStoreListEventArgs : System.EventArgs
{
    internal string Charset = null;

    internal string _CertStore = null;
    public string CertStore { get{return _CertStore;} }

}

}


namespace CertificateSelector
{
  /// <summary>
  /// Client side of one forwarding pair: a WebSocket connection to the client plus a
  /// ForwardingChannel to the backend host and port given at construction.
  /// </summary>
  internal sealed class ForwardingConnection : WebSocketConnection, System.ICloneable
  {
  	private string forwardHost = ""; public string GetForwardHost() { return forwardHost; }

  	private int forwardPort = 0; public int GetForwardPort() { return forwardPort; }

  	/// <summary>
  	/// Created in the constructor, so it is never null in the other methods.
  	/// </summary>
  	private ConnectionBase hostConnection = null;

  	public ForwardingConnection(WebSocketServer server, System.Net.Sockets.Socket socket, string connectionId, string host, int port) : base(server, socket, connectionId)
  	{
  		forwardHost = host;
  		forwardPort = port;
  		// The connection hands its own SyncRoot to the channel as the channel's context object.
  		hostConnection = new ForwardingChannel(this, SyncRoot);
  	}

  	public override void SetTimeout(int seconds)
  	{
  		// Sets the timeout on both the client side and the host side.
  		base.SetTimeout(seconds);
  		hostConnection.SetTimeout(seconds);
  	}

  	/// <summary>
  	/// The cast holds for connections made by ForwardingServer.CreateClient; any other server type
  	/// throws InvalidCastException here.
  	/// </summary>
  	private ForwardingServer Server()
  	{
  		return (ForwardingServer) base.server;
  	}

  	/// <summary>
  	/// The client side is closed first; the backend is disconnected only if its socket is still
  	/// connected, and any exception from that is swallowed so it cannot escape the close.
  	/// </summary>
  	public override void CloseWithReason(int code, string reason)
  	{
  		base.CloseWithReason(code, reason);
  		if (hostConnection.IsSocketConnected())
  		{
  			try
  			{
  				hostConnection.SetConnected(false, false);
  			}
  			catch (System.Exception)
  			{
  			}
  		}
  	}

  	/// <summary>
  	/// Reads forwardHost and forwardPort when called, so values written back by ForwardOpenRequest
  	/// before this point are the ones used. The base method runs only after the backend connect
  	/// succeeds; any failure raises error 4201 and closes the client with 1011.
  	/// </summary>
  	protected internal  override void EstablishForwardConnection()
  	{
  		try
  		{
  			hostConnection.SetRemoteHost(forwardHost);
  			hostConnection.SetRemotePort(forwardPort);
  			hostConnection.SetLocalHost(Server().GetLocalHost());
  			hostConnection.SetTimeout(Server().GetDefaultTimeout());
  			hostConnection.SetConnected(true, true);
  			base.EstablishForwardConnection();
  		}
  		catch (System.Exception ex)
  		{
  			Server().RaiseError(connectionId, 4201, "Unable to establish connection to forwarding host. " + GetErrorMessage(ex));
  			this.Close(1011, "", false);
  		}
  	}

  	/// <summary>
  	/// Host and port go into one-element arrays so the handler can overwrite them and the new
  	/// values are copied back. Example: built with port 8080, a handler that sets forwardPorts[0]
  	/// to 9090 leaves forwardPort at 9090; with no handler the arrays and fields stay unchanged.
  	/// </summary>
  	protected internal  override void ForwardOpenRequest(string requestUri, string requestHost, string requestOrigin, string[] subProtocols, string version, string extensions, int[] statusCode, string[] responseHeaders)
  	{
  		string[] forwardHosts;
  		int[] forwardPorts;
  		forwardHosts = new string[] { forwardHost };
  		forwardPorts = new int[] { forwardPort };
  		Server().RaiseOpenRequestWithHeaders(connectionId, requestUri, requestHost, requestOrigin, subProtocols, version, extensions, statusCode, responseHeaders, forwardHosts, forwardPorts);
  		forwardHost = forwardHosts[0];
  		forwardPort = forwardPorts[0];
  	}

  	/// <summary>
  	/// Reports the data with direction 0 before sending and writes each frame immediately;
  	/// dataFormat and isFinal are not used. Accepting data on the channel is switched off during
  	/// the write and restored in the finally block, even after a failed write has raised 4203 and
  	/// closed the client.
  	/// </summary>
  	public override void ForwardDataToHost(int dataFormat, byte[] data, bool isFinal)
  	{
  		Server().RaiseForwardDataIn(connectionId, data, 0);
  		try
  		{
  			try
  			{
  				hostConnection.SetAcceptData(false);
  				hostConnection.Write(data, 1);
  			}
  			catch (System.Exception ex)
  			{
  				Server().RaiseError(connectionId, 4203, "Send data to forwarding host failed. " + GetErrorMessage(ex));
  				this.Close(1011, "", false);
  			}
  		}
  		finally
  		{
  			hostConnection.SetAcceptData(true);
  		}
  	}

  	/// <summary>
  	/// Mirror of ForwardDataToHost for the other direction: reports with direction 1, sends as a
  	/// binary frame whatever the source, raises 4202 on failure, and always turns accepting data
  	/// back on.
  	/// </summary>
  	public void ForwardDataToClient(byte[] data, bool isFinal)
  	{
  		Server().RaiseForwardDataIn(connectionId, data, 1);
  		try
  		{
  			try
  			{
  				SetAcceptData(false);
  				SendBinary(data);
  			}
  			catch (System.Exception ex)
  			{
  				Server().RaiseError(connectionId, 4202, "Send data to WebSocket client error. " + GetErrorMessage(ex));
  				this.Close(1011, "", false);
  			}
  		}
  		finally
  		{
  			SetAcceptData(true);
  		}
  	}

  	public void HandleRemoteClose(int code, string reason)
  	{
  		// When the backend closes, the client is closed with 1001 only if it is open. The backend's
  		// own code and reason are not passed on.
  		if (IsOpen())
  		{
  			this.Close(1001, "", false);
  		}
  	}

    /// <summary>
    /// Only the exception's Message goes into error descriptions; its type and inner exceptions are
    /// dropped.
    /// </summary>
    protected internal static string GetErrorMessage(System.Exception ex)
    {
        return ex.Message;
    }
 }

}

namespace CertificateSelector
{
  /// <summary>
  /// Backend side of one ForwardingConnection. It is built without TLS and with an empty
  /// end-of-line value, and it hands every callback straight to its owner.
  /// </summary>
  internal sealed class ForwardingChannel : ConnectionBase
  {
  	private ForwardingConnection owner = null;

  	public ForwardingChannel(ForwardingConnection owner, object context) : base(null, context)
  	{
  		this.owner = owner;
  		SetUseTls(false);
  		SetEndOfLine(NetworkConnection.EmptyEndOfLine);
  	}

  	public override void ReceiveData(byte[] data, bool isFinal)
  	{
  		owner.ForwardDataToClient(data, isFinal);
  	}

  	public override void OnClose(int code, string reason)
  	{
  		owner.HandleRemoteClose(code, reason);
  	}

  	/// <summary>
  	/// The backend's own code is folded into the message and the error is reported under 4204; for
  	/// example, code 5 with message "x" becomes "5: x".
  	/// </summary>
  	public override void NotifyError(int code, string message)
  	{
  		owner.NotifyError(4204, "" + code + ": " + message);
  	}
 }

}

namespace CertificateSelector
{
  /// <summary>
  /// WebSocket server that keeps per-connection close settings and frame options, and fires events
  /// on the owner when it implements ServerEventHandler.
  /// </summary>
  internal class WebSocketServer : SocketServer
  {
  	/// <summary>
  	/// Used by CloseConnection and reset to -1 after each call, so a code set through ApplySetting
  	/// applies only to the next close.
  	/// </summary>
  	private int disconnectStatusCode = -1;

  	private string disconnectStatusDescription = "";

  	/// <summary>
  	/// 128 * 1024 = 131072 bytes.
  	/// </summary>
  	private int maxFrameSize = 128 * 1024;

  	private bool bufferMessage = false;

  	private bool waitForCloseResponse = true;

  	private ServerEventHandler eventHandler = null;

  	public WebSocketServer(object owner, object context) : base(owner, context)
  	{
  		if (owner is ServerEventHandler)
  		{
  			this.eventHandler = (ServerEventHandler) owner;
  		}
  		// New servers start with a 60-second timeout and not accepting connections.
  		SetDefaultTimeout(60);
  		SetAcceptMode(false);
  	}

  	public void SetAcceptMode(bool accept)
  	{
  		// State 1 means accepting and 3 means not; IsRunning treats every state other than 3 as
  		// running.
  		SetState(accept ? 1 : 3);
  	}

  	public bool IsRunning()
  	{
  		return GetState() != 3;
  	}

  	public int GetMaxFrameSize()
  	{
  		return maxFrameSize;
  	}

  	public bool GetBufferMessage()
  	{
  		return bufferMessage;
  	}

  	public bool GetWaitForCloseResponse()
  	{
  		return waitForCloseResponse;
  	}

  	public void SendText(object connection, string text)
  	{
  		this.GetConnection(connection).SendText(text);
  	}

  	public void SendFile(object connection, string fileName)
  	{
  		this.GetConnection(connection).SendFile(fileName);
  	}

  	/// <summary>
  	/// The finally block resets the status code and description even if the connection lookup or
  	/// the close throws.
  	/// </summary>
  	public void CloseConnection(object connection)
  	{
  		try
  		{
  			this.GetConnection(connection).Close(disconnectStatusCode, disconnectStatusDescription, true);
  		}
  		finally
  		{
  			disconnectStatusCode = -1;
  			disconnectStatusDescription = "";
  		}
  	}

  	/// <summary>
  	/// Plain WebSocket connection sized with the server's receive buffer; ForwardingServer
  	/// overrides this to build ForwardingConnection.
  	/// </summary>
  	protected internal override ConnectionBase CreateClient(System.Net.Sockets.Socket socket, string connectionId)
  	{
  		WebSocketConnection client = new WebSocketConnection(this, socket, connectionId);
  		client.SetBufferSize(ReceiveBufferSize);
  		return client;
  	}

  	/// <summary>
  	/// Each setting acts as a getter when IsRead() is true, returning its current value as a string.
  	/// Otherwise it stores the new value and returns "". Names not listed here go to the base
  	/// class.
  	/// </summary>
  	protected internal override string ApplySetting(ConfigReader setting)
  	{
  		if (setting.Is("DisconnectStatusCode"))
  		{
  			if (setting.IsRead())
  			{
  				return "" + disconnectStatusCode;
  			}
  			disconnectStatusCode = setting.IntValue();
  			return "";
  		}
  		else if (setting.Is("DisconnectStatusDescription"))
  		{
  			if (setting.IsRead())
  			{
  				return disconnectStatusDescription;
  			}
  			disconnectStatusDescription = setting.Value();
  			return "";
  		}
  		else if (setting.Is("MaxFrameSize"))
  		{
  			if (setting.IsRead())
  			{
  				return "" + maxFrameSize;
  			}
  			maxFrameSize = setting.IntValue();
  			return "";
  		}
  		else if (setting.Is("BufferMessage"))
  		{
  			if (setting.IsRead())
  			{
  				// Concatenating a bool yields "True" or "False", so reads return those capitalized
  				// forms.
  				return "" + bufferMessage;
  			}
  			bufferMessage = setting.BoolValue();
  			return "";
  		}
  		else if (setting.Is("WaitForCloseResponse"))
  		{
  			if (setting.IsRead())
  			{
  				return "" + waitForCloseResponse;
  			}
  			waitForCloseResponse = setting.BoolValue();
  			return "";
  		}
  		else
  		{
  			return base.ApplySetting(setting);
  		}
  	}

  	/// <summary>
  	/// Stops data intake first, then calls SetConnected on the connection while holding that
  	/// connection's sync root.
  	/// </summary>
  	protected internal override void ReleaseConnection(object connection)
  	{
  		WebSocketConnection client = (WebSocketConnection) connection;
  		client.StopAcceptingData();
    // The Monitor.Enter / Monitor.Exit pair in try/finally works like a lock statement, so the
    // lock is released even if SetConnected throws.
    object syncRoot; System.Threading.Monitor.Enter(syncRoot = client.GetSyncRoot());
  		try
  		{
  			client.SetConnected(true, false);
  		}
  		finally { System.Threading.Monitor.Exit(syncRoot); }
    }

  	private WebSocketConnection GetConnection(object connection)
  	{
  		return (WebSocketConnection) FindConnection(connection);
  	}

  	public virtual void RaiseOpenRequest(string connectionId, string requestUri, string requestHost, string requestOrigin, string[] subProtocols, string version, string extensions, int[] statusCode, string[] responseHeaders)
  	{
  		if (this.eventHandler != null)
  		{
  			this.eventHandler.FireWebSocketOpenRequest(connectionId, requestUri, requestHost, requestOrigin, subProtocols, version, extensions, statusCode, responseHeaders);
  		}
  	}

  	/// <summary>
  	/// The id is recorded in OpenConnectionIds before the event, whether or not a handler is set.
  	/// </summary>
  	public virtual void RaiseConnected(string connectionId)
  	{
  		this.OpenConnectionIds.Add(connectionId);
  		if (this.eventHandler != null)
  		{
  			this.eventHandler.FireConnected(connectionId);
  		}
  	}

  	public virtual void RaiseDataIn(string connectionId, int dataFormat, byte[] data, bool isFinal)
  	{
  		if (this.eventHandler != null)
  		{
  			this.eventHandler.FireDataIn(connectionId, dataFormat, data, isFinal);
  		}
  	}

  	/// <summary>
  	/// Bookkeeping is removed only for known ids, but the Disconnected event fires for any id,
  	/// including one already removed.
  	/// </summary>
  	public virtual void HandleDisconnected(string connectionId, int statusCode, string description)
  	{
  		if (Connections.ContainsKey(connectionId))
  		{
  			if (this.OpenConnectionIds.Contains(connectionId))
  			{
  				this.OpenConnectionIds.Remove(connectionId);
  			}
  			Connections.Remove(connectionId);
  		}
  		if (this.eventHandler != null)
  		{
  			this.eventHandler.FireDisconnected(connectionId, statusCode, description);
  		}
  	}

  	protected internal override void RaiseConnectionRequest(string address, int port, bool[] accept)
  	{
  		if (this.eventHandler != null)
  		{
  			this.eventHandler.FireConnectionRequest(address, port, accept);
  		}
  	}

  	public override void RaiseReadyToSend(string connectionId)
  	{
  		if (this.eventHandler != null)
  		{
  			this.eventHandler.FireReadyToSend(connectionId);
  		}
  	}

  	protected internal override void RaiseError(string connectionId, int errorCode, string description)
  	{
  		if (this.eventHandler != null)
  		{
  			this.eventHandler.FireError(connectionId, errorCode, description);
  		}
  	}
 }

}

namespace CertificateSelector
{
  /// <summary>
  /// Forwarding server: each accepted socket becomes a ForwardingConnection to the configured
  /// backend, and events go to the owner when it implements ForwardingEventHandler.
  /// </summary>
  internal sealed class ForwardingServer : WebSocketServer
  {
  	private string forwardHostName = "";

  	private int forwardHostPort = 0;

  	private ForwardingEventHandler forwardingHandler = null;

  	public ForwardingServer(object owner, object context) : base(owner, context)
  	{
  		// The base constructor has already taken the owner as ServerEventHandler if it implements
  		// that interface, so an owner can receive events through both handlers.
  		if (owner is ForwardingEventHandler)
  		{
  			forwardingHandler = (ForwardingEventHandler) owner;
  		}
  		// Sets the listen backlog to 0 for this server.
  		SetBacklog(0);
  	}

  	public string GetForwardHostName()
  	{
  		return forwardHostName;
  	}

  	public void SetForwardHostName(string hostName)
  	{
  		forwardHostName = hostName;
  	}

  	public int GetForwardHostPort()
  	{
  		return forwardHostPort;
  	}

  	public void SetForwardHostPort(int port)
  	{
  		forwardHostPort = port;
  	}

  	protected internal override ConnectionBase CreateClient(System.Net.Sockets.Socket socket, string connectionId)
  	{
  		// Host and port are copied when the socket is accepted, so later calls to
  		// SetForwardHostName or SetForwardHostPort affect only new connections.
  		ForwardingConnection client = new ForwardingConnection(this, socket, connectionId, this.forwardHostName, this.forwardHostPort);
  		client.SetBufferSize(ReceiveBufferSize);
  		return client;
  	}

  	public void RaiseOpenRequestWithHeaders(string connectionId, string requestUri, string requestHost, string requestOrigin, string[] subProtocols, string version, string extensions, int[] statusCode, string[] responseHeaders, string[] forwardHosts, int[] forwardPorts)
  	{
  		if (forwardingHandler != null)
  		{
  			forwardingHandler.FireWebSocketOpenRequest(connectionId, requestUri, requestHost, requestOrigin, subProtocols, version, extensions, statusCode, responseHeaders, forwardHosts, forwardPorts);
  		}
  	}

  	public void RaiseForwardDataIn(string connectionId, byte[] data, int direction)
  	{
  		if (forwardingHandler != null)
  		{
  			forwardingHandler.FireDataIn(connectionId, data, direction);
  		}
  	}

  	/// <summary>
  	/// Does not call the base method, so forwarding connections are not added to OpenConnectionIds
  	/// and ServerEventHandler gets no Connected event.
  	/// </summary>
  	public override void RaiseConnected(string connectionId)
  	{
  		if (forwardingHandler != null)
  		{
  			forwardingHandler.FireConnected(connectionId);
  		}
  	}

  	protected internal override void RaiseConnectionRequest(string address, int port, bool[] accept)
  	{
  		if (forwardingHandler != null)
  		{
  			forwardingHandler.FireConnectionRequest(address, port, accept);
  		}
  	}

  	/// <summary>
  	/// Calls the base first, which cleans up the connection tables and fires the ServerEventHandler
  	/// event if one is set, and then fires the forwarding handler's event.
  	/// </summary>
  	public override void HandleDisconnected(string connectionId, int statusCode, string description)
  	{
  		base.HandleDisconnected(connectionId, statusCode, description);
  		if (forwardingHandler != null)
  		{
  			forwardingHandler.FireDisconnected(connectionId, statusCode, description);
  		}
  	}

  	/// <summary>
  	/// Errors go only to the forwarding handler; an owner's ServerEventHandler is not told about
  	/// them.
  	/// </summary>
  	protected internal override void RaiseError(string connectionId, int errorCode, string description)
  	{
  		if (forwardingHandler != null)
  		{
  			forwardingHandler.FireError(connectionId, errorCode, description);
  		}
  	}
 }

}
