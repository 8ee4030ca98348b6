using System;
using Solmevel;

namespace ObdaLor.Protocol.Utility
{
    /// <summary>
    /// Trace lines of the protocol and API parts, handed to one shared Solmevel Logger.
    /// </summary>
    public static class Trace
    {
        private static readonly Lazy<Logger> SharedLogger = new Lazy<Logger>(() => new Logger("ObdaLor"));

        /// <summary>
        /// The logger every line goes to; callers may listen to its LogAvailable event.
        /// </summary>
        public static Logger Logger => SharedLogger.Value;

        public static void WriteLine(TraceLevel level, string format, params object[] args)
        {
            // A line with no arguments is taken as it is, so braces in an exception message stay.
            var text = args == null || args.Length == 0 ? format : string.Format(format, args);
            Logger.AddLog(level + ": " + text, level == TraceLevel.Error ? LoggingLevel.Level1 : LoggingLevel.Level2);
        }
    }
}
