using System;
using System.Net;
using System.Threading;
using ObdaLor.Api;
using ObdaLor.Protocol;

namespace ObdaLor.Api.Example
{
    /// <summary>
    /// Runs the device server on the port given, prints each terminal that connects with its device
    /// info, asks the first terminal for its serial and prints the reply. Stops on Enter, at the end
    /// of input, or after the seconds given (120 by default).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.WriteLine("Usage: ObdaLorApiExample port [seconds]");
                return 1;
            }
            var seconds = args.Length > 1 ? int.Parse(args[1]) : 120;
            TiaraSettings.Instance.Port = port;
            TiaraSettings.Instance.ListenAddress = IPAddress.Loopback;
            TiaraServerManager.Bootstrapper();
            var server = new TiaraServerManager(TiaraSettings.Instance);
            var commandSent = 0;
            server.DeviceConnectionOpenedEvent += device => Console.WriteLine("Connected: {0} from {1}", device.TerminalName, device.IpAddress);
            server.DeviceConnectionClosedEvent += name => Console.WriteLine("Disconnected: {0}", name);
            server.DeviceInfoEvent += (sender, e) =>
            {
                var terminal = ((Models.DeviceSender)sender).TerminalName;
                Console.WriteLine("Device info of {0}: version {1}, mode {2}, address {3}", terminal, e.DeviceInfo.Version, e.DeviceInfo.WorkingMode, e.DeviceInfo.IpAddress);
                if (Interlocked.Exchange(ref commandSent, 1) == 0)
                {
                    Console.WriteLine("Asking {0} for its serial", terminal);
                    server.GetDeviceSerialAsyncTask(terminal);
                }
            };
            server.GetSerialEvent += (sender, e) => Console.WriteLine("Serial of {0}: {1}", ((Models.DeviceSender)sender).TerminalName, e.DeviceSerialModel?.Serial);
            server.Start();
            Console.WriteLine("Listening on 127.0.0.1:{0}; press Enter to stop", port);
            var reader = new Thread(() => Console.ReadLine()) { IsBackground = true };
            reader.Start();
            reader.Join(TimeSpan.FromSeconds(seconds));
            server.Dispose();
            Console.WriteLine("Stopped");
            return 0;
        }
    }
}
