/*
 * Event payload pairing a remote authentication request container with a terminal name. The
 * parameterless and single-argument constructors leave TerminalName null, so handlers must allow
 * for a missing name. Both properties stay settable after construction.
 */
using System;
using ObdaLor.Api.Models;

namespace ObdaLor.Api.CallBacks
{

    public class RemoteAuthRequestEventArgs: EventArgs
    {
        public RemoteAuthRequestEventArgs()
        {
            
        }

        public RemoteAuthRequestEventArgs(RemoteAuthRequestContainer remoteAuthRequestData)
        {
            RemoteAuthRequestData = remoteAuthRequestData;
        }
        
        public RemoteAuthRequestEventArgs(String terminalName, RemoteAuthRequestContainer remoteAuthRequestData)
        {
            RemoteAuthRequestData = remoteAuthRequestData;
            TerminalName          = terminalName;
        }

        public RemoteAuthRequestContainer RemoteAuthRequestData { get; set;}
        
        public String                     TerminalName { get; set;}
    }
}
