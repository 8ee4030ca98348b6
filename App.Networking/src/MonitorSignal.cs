using System.Threading;

namespace App.Networking
{
    /// <summary>
    /// Wait and wake on a session's lock object; both take the lock themselves.
    /// </summary>
    internal static class MonitorSignal
    {
        internal static void PulseAll(object target)
        {
            lock (target)
            {
                Monitor.PulseAll(target);
            }
        }

        internal static void Wait(object target, int timeout)
        {
            lock (target)
            {
                Monitor.Wait(target, timeout);
            }
        }
    }
}
