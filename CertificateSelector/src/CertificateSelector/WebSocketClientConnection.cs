using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using CertificateSelector;
namespace CertificateSelector{
	/// <summary>
	/// Client side of a WebSocket connection. The field state takes these values: 0 while the
	/// handshake is running, 1 when open, 2 while closing, and 3 when closed. It starts at 3, so a
	/// new instance counts as disconnected.
	/// </summary>
	internal sealed class WebSocketClientConnection : HttpClientBase{
		private WebSocketEventSink eventSink = null;
		private int state=3;
		private int frameType=0;
		private String origin = "";
		private String subProtocol = "";
		private int maxFrameSize = 131072;
		private WebSocketFrame inFrame = new WebSocketFrame();
		private ByteQueue inBuffer = new ByteQueue();
		private bool sending = false;
		private int closeCode=1000;
		private String closeReason=WebSocketFrame.CloseText(1000);
		private int disconnectStatusCode=-1;
		private String disconnectStatusDescription="";
		private String webSocketKey="";
		private MessageStream messageStream=null;
		private bool bufferMessage=false;
		private int bytesSent=0;

		public WebSocketClientConnection(Object owner, Object context):base(owner,context){
			if(owner is WebSocketEventSink){
				eventSink=(WebSocketEventSink)owner;
			}
			SetMinorVersion(1);
			SetKeepOpen(true);			
			PlainScheme = AltPlainScheme = "WS";  
			SecureScheme = "WSS";
			Initialize();
		}

		/// <summary>
		/// During the handshake (state 0) only the socket is checked. After that, the connection
		/// also has to be in the open state.
		/// </summary>
		public bool IsConnected(){
			if (state==0)
				return IsSocketConnected();
			else
				return IsSocketConnected() && state==1;
		}

		/*Connects to or disconnects from the websocket server.*/
		public void Run(bool bConnect){
			if(bConnect){
				if(state==1) throw new ErrorInfo(104, "Already connected. If you want to reconnect, close the current connection first.");
				bytesSent=0;
				state=0;
				SetMinorVersion(1);
				SetKeepOpen(true);
				SendRequest(1);
				// The status code and description are both parsed from the HTTP status line of the
				// upgrade response. A code other than 101 means the server refused the upgrade.
				int iStatusCode=HttpResponse.ParseStatusCode(StatusCodeToken(GetStatusLine()));
				String sDescription=ReasonPhrase(GetStatusLine());
				if(iStatusCode==101){
					if(!ValidateHandshake()){
						// If the handshake fails, 1002 is reported and sent as the close code. The
						// state moves to closing, not closed, so the server's close reply can
						// still be processed.
						iStatusCode=1002;
						sDescription=WebSocketFrame.CloseText(1002);
						NotifyError(4003, "Invalid handshake packet.");
						NotifyConnectionStatus("Websocket connection broken.", iStatusCode, sDescription, "");
						SendFrame(WebSocketFrame.CloseFrame(13, iStatusCode, sDescription, true));
						state=2;
					}else{
						BeginRawData(false, GetRemainder());
						NotifyConnectionStatus("Websocket connection complete.", 0, "OK", "");
						NotifyConnected(0, "OK");
						// The state is set to open before the ready-to-send notification, because
						// NotifyReadyToSend returns early unless the state is 1.
						state=1;
						SetAcceptData(true);
						NotifyReadyToSend();
					}
				}else{
					state=3;
					NotifyConnectionStatus("Websocket connection broken.", iStatusCode, sDescription, "");
				}
			}else{
				// Closing is ignored unless the connection is open. This makes a repeated Close,
				// or a Close before connecting, do nothing.
				if(state!=1) return;
				state=2;
				try{
					// DisconnectStatusCode and DisconnectStatusDescription are used once and then
					// reset. A value of -1 or an empty description falls back to 1000 and its
					// standard text.
					closeCode=disconnectStatusCode>-1 ? disconnectStatusCode : 1000;
					closeReason=IsEmpty(disconnectStatusDescription) ? WebSocketFrame.CloseText(closeCode) : disconnectStatusDescription;
					disconnectStatusCode=-1;
					disconnectStatusDescription="";
					try{
						SendFrame(WebSocketFrame.CloseFrame(13, closeCode, closeReason, true));
					}catch(ErrorInfo e){
						throw new ErrorInfo(4002, e.Text());
					}

					// This loop pumps events until the peer's close frame arrives (ReceiveData
					// then sets state 3) or the socket drops. The finally block always leaves the
					// state closed, even if sending fails.
					while(IsSocketConnected() && state==2){
						DoEvents();
						CheckTimeout();
					}
				}finally{
					state=3;
				}
			}
		}

		/*Returns the message type used when sending data*/
		public int GetFrameType(){
			return frameType;
		}

		/*Specifies the message type used when sending data*/
		public void SetFrameType(int iFrameType){
			frameType = iFrameType;
		}

		/*Sends an array of bytes to the host as a websocket message.*/
		public override void SendBinary(byte[] barrMessage, int iOffset, int iLen){
			// A null or empty array returns without sending anything. The length check uses the
			// whole array, not iLen, so a non-empty array with iLen 0 still sends an empty frame.
			if(barrMessage == null || barrMessage.Length==0) return;
			if(state!=1){
				throw new ErrorInfo(1117, "Action impossible while not connected.");
			}

			int iMessageType=2;

			// With frame type 0, the payload itself decides: text (1) if it is valid UTF-8,
			// otherwise binary (2). Any other type value is passed through unchanged as the
			// opcode.
			switch(frameType){
				case 0:
					if(WebSocketFrame.IsUtf8(barrMessage, iOffset, iLen)){
						iMessageType=1;
					}
					else {
						iMessageType=2;
					}
					break;
				case 1:
					iMessageType=1;
					break;
				case 2:
					iMessageType=2;
					break;
				default:
					iMessageType=frameType;
					break;
			}
			// bytesSent stays 0 until the frame has been fully written. If SendFrame throws, it
			// reads 0 instead of a partial count.
			bytesSent=0;
			SendFrame(new WebSocketFrame(13, iMessageType, true, barrMessage, iOffset, iLen, maxFrameSize)); //send as a single frame
			bytesSent = iLen;
		}

		/*Origin sent to the websocket server*/
		public String GetOrigin(){
			return origin;
		}

		/*Origin sent to the websocket server*/
		public void SetOrigin(String sOrigin){
			origin = sOrigin;
		}

		/*Subprotocol used on the server connection*/
		public String GetProtocol(){
			return subProtocol;
		}

		/*Subprotocol used on the server connection*/
		public void SetProtocol(String sSubProtocol){
			subProtocol = sSubProtocol;
		}

		/*Number of bytes currently sent*/
		public int GetBytesSent(){
			return bytesSent;
		}

		/*Connects the component to a remote host.*/
		public void Connect(String sURL){
			SetUrl(sURL);
			Run(true);
		}

		/*Disconnects from a websocket server. Has no effect if the connection is inactive.*/
		public void Close(){
			Run(false);
		}

		/*Sends a string to the host as a websocket message.*/
		public void SendText(String sMessage){
			byte[] message;
			if(IsEmpty(sMessage)) return;
			if(state!=1){
				throw new ErrorInfo(1117, "Action impossible while not connected.");
			}
			bytesSent=0;
			
			message = ByteCodec.ToBytes(sMessage);
			SendFrame(new WebSocketFrame(13, 1, true, message, 0, message.Length, maxFrameSize));
			bytesSent = message.Length;
		}

		/*Received message data is written to this stream.*/
		public void SetMessageStream(MessageStream stream){
			messageStream = stream;
		}

		protected internal override String GetProperty(ConfigReader config){
			if(config.Is("StatusLine")){
				if(config.IsRead()) return GetStatusLine();
			}else if(config.Is("TransferredData")) {
				// TransferredData returns the raw bytes held by the base class, converted to a
				// string.
				if(config.IsRead()) return ByteCodec.ToText(GetTransferredData());
			}else if(config.Is("MaxFrameSize")) {
				if(config.IsRead()) return "" + maxFrameSize;
				maxFrameSize = config.IntValue();
			}else if(config.Is("DisconnectStatusCode")) {
				if(config.IsRead()) return "" + disconnectStatusCode;
				disconnectStatusCode = config.IntValue();
			}else if(config.Is("DisconnectStatusDescription")) {
				if(config.IsRead()) return disconnectStatusDescription;
				disconnectStatusDescription = config.Value();
			}else if(config.Is("BufferMessage")) {
				if(config.IsRead()) return "" + bufferMessage;
				bufferMessage = config.BoolValue();
			}else if(config.Is("URL")) {
				if(config.IsRead()) return "" + GetUrl();
			}else{
				return base.GetProperty(config);
			}
			return "";
		}

		protected internal override void Initialize(){}

		protected internal override void WriteHandshakeHeaders(HeaderWriter writer){
			writer.Append("Upgrade: websocket").Append("\r\n");
			writer.Append("Connection: Upgrade").Append("\r\n");
			// A new random 16-byte key is generated for each handshake and kept so that
			// ValidateHandshake can check the server's accept value against it.
			webSocketKey=ByteCodec.Base64(RandomSource.Bytes(16));
			writer.Append("Sec-WebSocket-Key: "+webSocketKey).Append("\r\n");
			writer.Append("Sec-WebSocket-Version: "+13).Append("\r\n");
			if(!IsEmpty(subProtocol)){
				writer.Append("Sec-WebSocket-Protocol: "+subProtocol).Append("\r\n");
			}
			// When no origin is set, the literal text "null" is sent, so the Origin header is
			// always present.
			writer.Append("Origin: "+ (IsEmpty(origin) ? "null" : origin)).Append("\r\n");
		}

		public override void ReceiveData(byte[] barrData, bool bEOL){
			int iRead;
			byte[] barrTemp;
			byte[] barrTemp2;
			byte[] barrPayload;
			Exception exception;
			try{
				switch(state){
				default:
					base.ReceiveData(barrData, bEOL);
					break;
				case 1:
				case 2:
					// Incoming bytes are added to the buffer, and as many frames as possible are
					// parsed from it. Bytes the parser consumes are removed, and an incomplete
					// frame stays in the buffer until more data arrives.
					inBuffer.Append(barrData);
					iRead=0;
					do{
						iRead = inFrame.Parse(inBuffer.ToArray(), 0);
						inBuffer.Remove(0, iRead);

						// The loop stops when the frame is neither finished nor a usable fragment,
						// meaning more bytes are needed.
						if(!(inFrame.IsComplete() || inFrame.IsFragment())){
							break;
						}

						// When BufferMessage is on, fragments are accumulated silently and only
						// the complete message is delivered.
						if(!inFrame.IsComplete() && bufferMessage){
							continue;
						}

						switch(inFrame.Opcode()){
							// A ping (9) is answered with a pong (10) that carries the same
							// payload.
							case 9:
								barrTemp=inFrame.Payload();
								SendFrame(new WebSocketFrame(13, 10, true, barrTemp, 0, barrTemp.Length, -1));
								break;
							case 8:
								// A close frame received while already closing is the peer's reply
								// to our close. The locally chosen code is reported, and no second
								// close frame is sent.
								if(state==2){
									OnDisconnected(closeCode, closeReason);
									state=3;
									SetConnected(false, false);
								}else{
									state=2;
									closeCode=1000;
									closeReason=WebSocketFrame.CloseText(closeCode);
									barrTemp2=inFrame.Payload();
									if(barrTemp2 != null && barrTemp2.Length>0){
										// A close frame initiated by the peer carries a 2-byte
										// big-endian code followed by an optional reason. For
										// example, the bytes 03 E8 give code 1000.
										closeCode=(int)WebSocketFrame.ReadBigEndian(barrTemp2, 0, 2);
										closeReason=ByteCodec.ToText(barrTemp2, 2, barrTemp2.Length-2);
										if(IsEmpty(closeReason)){
											closeReason=WebSocketFrame.CloseText(closeCode);
										}
									}
									try{
										try{
											// The close reply always uses 1000, whatever code the
											// peer sent. A failure while sending is ignored so
											// that the disconnect is still reported and the socket
											// is closed.
											SendFrame(WebSocketFrame.CloseFrame(13, 1000, WebSocketFrame.CloseText(1000), true));
										}catch(Exception){
										}
									}finally{
										OnDisconnected(closeCode, closeReason);
										state=3;
										SetConnected(false, false);
									}
								}
								break;
							default:
								barrPayload=null;
								if(inFrame.IsComplete()){
									barrPayload=inFrame.Payload();
								}else{
									barrPayload=inFrame.Fragment();
								}
								// Pong payloads are reported through NotifyDataIn but are never
								// written to the message stream.
								if(inFrame.Opcode()!=10){
									try{
										if(messageStream!=null){
											messageStream.Write(barrPayload);
										}
									}catch(Exception e){
										ReportError(e);
									}
								}
								if(barrPayload!=null && barrPayload.Length>0){
									NotifyDataIn(inFrame.Opcode(), barrPayload, inFrame.IsComplete());
								}
								break;
							}
						// A finished frame is reset completely, while a fragment is only partly
						// reset so that message-level state carries over to the next fragment.
						if(inFrame.IsComplete()){
							inFrame.Reset();
						}else{
							inFrame.ResetFragment();
						}
					}while(iRead>0 && inBuffer.Count()>0);
					break;
				}
			}catch(Exception e){
				exception=e;
				ReportError((exception is ErrorInfo) ? (ErrorInfo)exception : new ErrorInfo(exception));
			}
		}

		/*Sends the contents of a stream to the host as a websocket message.*/
		public override void SendStream(MessageStream stream, bool bClose){
			if(state!=1){
				throw new ErrorInfo(1117, "Action impossible while not connected.");
			}
			byte[] barrBuffer;
			int iRead;
			WebSocketFrame frame=null;
			int iType;
			int iFrameLen=0;
			try{
				// Streaming needs blocking behaviour, because each chunk is written before the
				// next read reuses the same buffer.
				if(Context.MayBlock()==false && GetTimeout()==0){
					throw new ErrorInfo(702, "This operation cannot be performed in a non-blocking manner.");
				}
				barrBuffer=new byte[maxFrameSize];
				iRead=-1;
				frame=null;
				iType=2;
				// Stream messages are binary unless the frame type is 1. Frame type 0 does not
				// inspect the payload here.
				switch(frameType){
				case 0:
				case 2:
					iType=2;
					break;
				case 1:
					iType=frameType;
					break;
				}
				bytesSent = 0;
				while((iRead=stream.Read(barrBuffer, 0, barrBuffer.Length))>0){
					lock(SyncRoot){
						// Each chunk is sent one read late. This lets the last chunk be recognised
						// and marked as final. Every frame after the first carries opcode 0
						// (continuation). For example, 300 KB with 128 KB chunks gives frames of
						// type 2, 0 and 0 (final).
						if(frame!=null){
							frame.SetFinal(false);
							SendFrame(frame);
							bytesSent += iFrameLen;
						}
						// The frame refers to the buffer and the next read comes before its
						// lagged send, so that read goes into a new buffer.
						frame=new WebSocketFrame(13, iType, true, barrBuffer, 0, iRead, -1);
						barrBuffer=new byte[barrBuffer.Length];
						iFrameLen=iRead;
						iType=0;
					}
				}
				if(frame!=null){
					frame.SetFinal(true);
					SendFrame(frame);
					bytesSent += iFrameLen;
				}
			}
			catch(IOException e){
				throw new ErrorInfo(305, "Cannot read from stream: "+ErrorInfo.MessageOf(e));
			}finally{
				try{
					// The stream is closed even if sending fails. Errors during closing are
					// swallowed so they do not hide the original exception.
					if(bClose && stream != null) stream.Close();
				}catch(IOException){}
			}
		}

		private bool ValidateHandshake(){
			HttpHeader header = HttpHeaders.Find(ReplyHeaders, "Upgrade");
			String sTempHeader;
			byte[] barrEncodedMD5;

			if(header == null) return false;
			// Upgrade and Connection are matched case-insensitively as substrings, so values such
			// as "keep-alive, Upgrade" are accepted.
			sTempHeader = header.Value().ToLower();
			if(sTempHeader.IndexOf("websocket") < 0) return false;

			header = HttpHeaders.Find(ReplyHeaders, "Connection");
			if(header == null) return false;
			sTempHeader = header.Value().ToLower();
			if(sTempHeader.IndexOf("upgrade") < 0) return false;

			// The expected accept value is the base64 encoding of the SHA-1 hash (hash type 7) of
			// the key concatenated with the RFC 6455 GUID.
			barrEncodedMD5 = ByteCodec.AsciiBytes(webSocketKey + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11");
			barrEncodedMD5=ByteCodec.Hash(7, barrEncodedMD5);

			header = HttpHeaders.Find(ReplyHeaders, "Sec-WebSocket-Accept");
			if(header == null) return false;
			sTempHeader = header.Value().ToLower();

			if(sTempHeader.IndexOf(ByteCodec.Base64(barrEncodedMD5).ToLower()) < 0) return false;

			header = HttpHeaders.Find(ReplyHeaders, "Sec-WebSocket-Protocol");
			if(header!=null){
				sTempHeader = header.Value().ToLower();
				// A subprotocol returned by the server must appear within the requested value. The
				// server's spelling then replaces the stored subprotocol.
				if(IsEmpty(subProtocol) || subProtocol.ToLower().IndexOf(sTempHeader) < 0){
					return false;
				}
				subProtocol = header.Value();
			}
			return true;
		}

		private void SendFrame(WebSocketFrame fPacket){
			Exception exception;
			int iFrame;

			if(fPacket == null) return;

			// The sending flag spins until any send in progress ends, so that the header and
			// fragment frames of different messages do not interleave.
			while(sending){
				DoEvents();
			}

			lock(SyncRoot){
				sending = true;
			}
			try{
				lock(SyncRoot){
					try{
						// The first frame is written, then any continuation frames it has. Any
						// write failure closes the socket and is raised as error 4001.
						Write(fPacket.Serialize(), 1);
					}catch(Exception e){
						exception = e;
						SetConnected(false, false);
						throw new ErrorInfo(exception, 4001, "Error sending packet: " + ErrorInfo.MessageOf(exception));
					}
				}
				for(iFrame=0; iFrame < fPacket.ContinuationCount(); iFrame++){
					lock(SyncRoot){
						try{
							Write(fPacket.Continuation(iFrame).Serialize(), 1);
						}catch(Exception e){
							exception = e;
							SetConnected(false, false);
							throw new ErrorInfo(exception, 4001, "Error sending packet: " + ErrorInfo.MessageOf(exception));
						}
					}
				}
			}finally{
				sending = false;
			}
		}

		/*Fires when the connection is complete.*/
		public void NotifyConnected(int iStatusCode, String sDescription){
			if(eventSink!=null) eventSink.FireConnected(iStatusCode, sDescription);
		}

		/*Fires when a connection status changes.*/
		public override void NotifyConnectionStatus(String sConnectionEvent, int iStatusCode, String sDescription, String sConnectionID){
			if(eventSink!=null) eventSink.FireConnectionStatus(sConnectionEvent, iStatusCode, sDescription);
		}

		/*Fires when data is received.*/
		public void NotifyDataIn(int iMessageType, byte[] barrData, bool bLastFrame){
			if(eventSink!=null) eventSink.FireDataIn(iMessageType, barrData, bLastFrame);
		}

		/*Fires when the connection is closed.*/
		public void OnDisconnected(int iStatusCode, String sDescription){
			NotifyConnectionStatus("Websocket disconnected.", iStatusCode, sDescription, "");
			if(eventSink!=null) eventSink.FireDisconnected(iStatusCode, sDescription);
		}

		/*Fires when the connection with the remote host is closed.*/
		public override void OnClose(int iStatusCode, String sDescription){
			// A close at the socket level during closing reports the stored close code. In any
			// other active state it reports 1006, and if the connection was already closed nothing
			// is reported.
			if(state==2){
				OnDisconnected(closeCode, closeReason);
			}else if(state!=3){
				OnDisconnected(1006, WebSocketFrame.CloseText(1006));
			}
			state=3;
		}

		/*Fires when an error condition on the websocket occurs.*/
		public override void NotifyError(int iStatusCode, String sDescription){
			if(eventSink!=null) eventSink.FireError(iStatusCode, sDescription);
		}

		/*Fires when the HTTP header line is received from the remote host.*/
		public override void NotifyHeader(String HeaderField, String sHeaderValue){
			if(eventSink!=null) eventSink.FireHeader(HeaderField, sHeaderValue);
		}

		/*Fires when the component is ready to send data.*/
		public override void NotifyReadyToSend(){
			if(state!=1) return;
			if(eventSink!=null)
				eventSink.FireReadyToSend();
		}

		/*Fires when the HTTP exchange encounters a redirection.*/
		public override void NotifyRedirect(String HeaderField, bool[] bpRetryRedirect){
			if(eventSink!=null) eventSink.FireRedirect(HeaderField, bpRetryRedirect);
		}

		/*Fires when the remote host sets a cookie.*/
		public override void NotifySetCookie(String sName, String sValue, String sExpires, String sDomain, String sPath, bool bSecure){
			if(eventSink!=null) eventSink.FireSetCookie(sName, sValue, sExpires, sDomain, sPath, bSecure);
		}

		private static bool IsEmpty(String sValue){
			return sValue==null || sValue.Length == 0;
		}
	}

}
