using System;
using System.Threading;
using ObdaLor.Protocol;

namespace ObdaLor.Protocol.Example
{
    /// <summary>
    /// Starts the terminals' WebSocket server on a port (default 1884), prints what each terminal
    /// sends and echoes text back to the terminal named on the command line. A terminal connects at
    /// ws://host:port/terminal-name.
    /// Usage: WebSocketServerExample [port] [terminal name] [seconds to run, default until Enter]
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 1884;
            string terminal = args.Length > 1 ? args[1] : "terminal1";
            using (var server = new TiaraWebSocketServer(port))
            {
                server.GetWebSocketObservable().Subscribe(new Printer(server, terminal));
                server.Start();
                Console.WriteLine("Listening on ws://127.0.0.1:{0}/{1}", port, terminal);
                if (args.Length > 2)
                {
                    Thread.Sleep(int.Parse(args[2]) * 1000);
                }
                else
                {
                    Console.WriteLine("Press Enter to stop.");
                    Console.ReadLine();
                }
                server.Stop();
            }
            return 0;
        }

        private sealed class Printer : IObserver<ObdaLor.Protocol.WebSocket.WebSocketDataModel>
        {
            private readonly TiaraWebSocketServer server;
            private readonly string terminal;

            public Printer(TiaraWebSocketServer server, string terminal)
            {
                this.server = server;
                this.terminal = terminal;
            }

            public void OnNext(ObdaLor.Protocol.WebSocket.WebSocketDataModel data)
            {
                if (data.DataFormat == 1)
                {
                    Console.WriteLine("text: {0}", data.Text);
                    // The model does not say which terminal sent it, so the echo goes to the one named.
                    bool sent = server.SendText("echo: " + data.Text, terminal).Result;
                    Console.WriteLine(sent ? "echoed to " + terminal : terminal + " is not connected");
                }
                else
                {
                    Console.WriteLine("binary: {0} bytes: {1}", data.TextB.Length, BitConverter.ToString(data.TextB));
                }
            }

            public void OnError(Exception error)
            {
                Console.WriteLine("error: {0}", error.Message);
            }

            public void OnCompleted()
            {
            }
        }
    }
}
