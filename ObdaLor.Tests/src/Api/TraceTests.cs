using System;
using System.Collections.Concurrent;
using System.Linq;
using NUnit.Framework;
using ObdaLor.Protocol.Utility;
using Solmevel;

namespace ObdaLor.Tests.Api
{
    [TestFixture]
    public class TraceTests
    {
        [Test]
        public void LinesReachTheLoggerAtTheirLevel()
        {
            var lines = new ConcurrentQueue<OnLogAvailableEventArgs>();
            EventHandler<OnLogAvailableEventArgs> handler = (s, e) => lines.Enqueue(e);
            Trace.Logger.LogAvailable += handler;
            Trace.WriteLine(TraceLevel.Error, "trace1 failed: {bad}");
            Trace.WriteLine(TraceLevel.Info, "trace1 on {0}", "T1");
            Trace.Logger.LogAvailable -= handler;
            var mine = lines.Where(l => l.Log.Contains("trace1")).ToList();
            Assert.AreEqual(2, mine.Count);
            StringAssert.Contains("Error: trace1 failed: {bad}", mine[0].Log);
            Assert.AreEqual(LoggingLevel.Level1, mine[0].LoggingLevel);
            StringAssert.Contains("Info: trace1 on T1", mine[1].Log);
            Assert.AreEqual(LoggingLevel.Level2, mine[1].LoggingLevel);
        }
    }
}
