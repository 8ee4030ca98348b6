using System;

namespace Solmevel
{
    /// <summary>
    /// A line that Logger has just accepted, as it is written to the file, with its level.
    /// </summary>
    public class OnLogAvailableEventArgs : EventArgs
    {
        public OnLogAvailableEventArgs(string log, LoggingLevel loggingLevel)
        {
            Log = log;
            LoggingLevel = loggingLevel;
        }

        public string Log { get; private set; }

        public LoggingLevel LoggingLevel { get; private set; }
    }
}
