/*
 * Maps each terminal name to one WebSocket connection id behind a single lock.
 */
using System.Collections.Generic;

namespace ObdaLor.Protocol.WebSocket
{
    /// <summary>
    /// Terminal name to WebSocket connection id. Used from the server's connection threads and from
    /// callers, so every member locks.
    /// </summary>
    public class WebSocketClientCollection
    {
        private readonly Dictionary<string, string> clients = new Dictionary<string, string>();

        public void Add(string terminalName, string connectionId)
        {
            lock (clients)
            {
                // Dictionary.Add throws ArgumentException when the name is already present, so a
                // terminal must be removed before it is added again.
                clients.Add(terminalName, connectionId);
            }
        }

        public bool Remove(string terminalName)
        {
            lock (clients)
            {
                // Returns false when the name was not present.
                return clients.Remove(terminalName);
            }
        }

        public bool ContainsKey(string terminalName)
        {
            lock (clients)
            {
                return clients.ContainsKey(terminalName);
            }
        }

        public bool TryGetValue(string terminalName, out string connectionId)
        {
            lock (clients)
            {
                // When the name is absent this returns false and sets connectionId to null.
                return clients.TryGetValue(terminalName, out connectionId);
            }
        }
    }
}
