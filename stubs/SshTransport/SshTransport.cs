// Stand-in: a plain SSH transport with no network, key exchange, ciphers, host keys or user authentication; its "session" channel with the "sftp" subsystem runs this machine's sftp-server over pipes.
using System;
using System.Diagnostics;
using System.IO;

namespace App.Networking
{
    internal sealed class SshTransport
    {
        private string program = "/usr/lib/openssh/sftp-server";
        private Process server;

        /// <summary>
        /// Setting "SftpServerProgram": the program the sftp subsystem runs.
        /// </summary>
        internal string ReadSetting(SettingsReader setting)
        {
            if (!setting.IsNamed("SftpServerProgram")) throw new SftpException(202, "Unknown setting.");
            if (setting.IsQuery()) return program;
            program = setting.GetValue();
            return "";
        }

        internal void OpenChannel(string channelType)
        {
            if (channelType != "session") throw new SftpException(1003, "Channel type \"" + channelType + "\" refused.");
        }

        /// <summary>
        /// Starts the sftp subsystem and returns its output and its input; other requests are
        /// refused.
        /// </summary>
        internal Stream[] Request(string requestType, string data)
        {
            if (requestType != "subsystem" || data != "sftp") throw new SftpException(1003, "Channel request \"" + requestType + "\" refused.");
            ProcessStartInfo start = new ProcessStartInfo(program) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
            try
            {
                server = Process.Start(start);
            }
            catch (Exception error)
            {
                throw new SftpException(1003, "Cannot start " + program + ": " + error.Message);
            }
            return new[] { server.StandardOutput.BaseStream, server.StandardInput.BaseStream };
        }

        /// <summary>
        /// Waits briefly for the server, which ends once its input is closed, then ends it.
        /// </summary>
        internal void Close()
        {
            if (server == null) return;
            if (!server.WaitForExit(2000)) server.Kill();
            server.Dispose();
            server = null;
        }
    }
}
