/*
 * Wraps a socket session and forwards each status, disconnect, incoming data, error and message
 * callback to the owning ConnectionManager. Each call is tagged with this connection's Id so the
 * manager can tell sessions apart.
 */
using System;
using System.Net.Sockets;

namespace App.Networking
{
	internal sealed class ClientConnection : ISessionControl, ICloneable
	{
			private ConnectionManager manager;
			protected internal string Id;

			internal ClientConnection (ConnectionManager manager, Socket socket, object state, string id) : base(null, socket, state)
			{
					this.manager = manager;
					Id = id;
			}

			/// <summary>
			/// Outgoing file streams go straight to the inherited SendStream.
			/// </summary>
			public void Handle (IFileStream item)
			{
					SendStream (item);
			}

			public string GetId ()
			{
					return Id;
			}

			public string Describe ()
			{
					return GetRemoteEndPoint ();
			}

			#region implemented abstract members of ISessionControl
			public override void NotifyStatus (int code, string text)
			{
					manager.RaiseConnectionStatus (Id, code, text);
			}

			public override void Disconnect ()
			{
					manager.RaiseDisconnected (Id);
			}

			/// <summary>
			/// Reports the bytes to the manager as incoming data under this Id. Nothing is sent on
			/// the socket here.
			/// </summary>
			public override void SendBytes (byte[] data, bool flag)
			{
					manager.RaiseDataIn (Id, data, flag);
			}

			public override void NotifyError (int code, string text)
			{
					manager.RaiseError (Id, code, text);
			}

			public override void NotifyMessage (int code, string text)
			{
					manager.RaiseMessage (Id, code, text);
			}
			#endregion

			#region ICloneable implementation

			/// <summary>
			/// Cloning always throws, so a connection can never be duplicated.
			/// </summary>
			public object Clone ()
			{
					throw new SftpException (702, "Clone is not supported by Connection.");
			}
			#endregion
	}
}
