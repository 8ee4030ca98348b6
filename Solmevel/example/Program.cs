using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace Solmevel.Example
{
    /// <summary>
    /// Logs a few lines through Logger (App.config turns logging on at Level3) and converts an
    /// address to its number and back with IPv4TypeConverter.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var text = args.Length > 0 ? args[0] : "192.168.1.20";
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var logger = new Logger("example", folder);
            logger.LogAvailable += (sender, e) => Console.Write("[{0}] {1}", e.LoggingLevel, e.Log);
            logger.AddLog("Example started");

            var converter = TypeDescriptor.GetConverter(typeof(IPv4));
            var address = (IPv4)converter.ConvertFrom(text);
            if (address == null)
            {
                logger.AddLog("Not an IPv4 address: " + text);
            }
            else
            {
                var number = (uint)converter.ConvertTo(address, typeof(uint));
                var back = converter.ConvertToString(converter.ConvertFrom(number));
                logger.AddLog(string.Format("{0} -> {1} (0x{1:X8}) -> {2}", text, number, back), LoggingLevel.Level2);
            }
            logger.AddLog("Dropped: Level4 is above the configured Level3", LoggingLevel.Level4);
            logger.AddLog("Example done");

            // A background thread writes the lines and ends with the process: wait (at most 5 s)
            // for the last line.
            string file = null;
            var watch = Stopwatch.StartNew();
            while (file == null && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(50);
                file = Directory.GetFiles(folder, "example_*.log").OrderBy(File.GetLastWriteTimeUtc).LastOrDefault();
                if (file != null && !File.ReadAllText(file).Contains("Example done")) file = null;
            }
            logger.Dispose();
            Console.WriteLine(file == null ? "No log file was written in " + folder : "Log file: " + file);
            return file == null ? 2 : address == null ? 1 : 0;
        }
    }
}
