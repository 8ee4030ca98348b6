namespace ObdaLor.Tests.Solmevel
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using NUnit.Framework;
    using global::Solmevel;

    [TestFixture]
    public class LoggerTest
    {
        private string folder;
        private Logger logger;

        [SetUp]
        public void SetUp()
        {
            folder = Path.Combine(Path.GetTempPath(), "solmevel-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            logger = new Logger("test", folder);
        }

        [TearDown]
        public void TearDown()
        {
            logger.Dispose();
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        // Shares write access, so the writer thread can still open the file while it is read.
        private static string[] ReadLines(string file)
        {
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        // The writer thread writes in the background, so wait (at most 5 s) for every line.
        private string[] WaitForLines(int count)
        {
            var watch = Stopwatch.StartNew();
            string[] files;
            do
            {
                Thread.Sleep(20);
                files = Directory.GetFiles(folder, "test_*.log").OrderBy(n => n).ToArray();
            } while (files.Sum(n => ReadLines(n).Length) < count && watch.ElapsedMilliseconds < 5000);
            return files;
        }

        [Test]
        public void WritesLinesAndStartsNewFilePastFileSizeLimit()
        {
            logger.FileSizeLimit = 2049;
            var text = new string('x', 80);
            string[] files = null;
            // Lines come in quick pairs, each pair while the writer waits for work.
            for (var i = 0; i < 40; i += 2)
            {
                logger.AddLog(i.ToString("D2") + text);
                logger.AddLog((i + 1).ToString("D2") + text);
                files = WaitForLines(i + 2);
                Assert.AreEqual(i + 2, files.Sum(n => ReadLines(n).Length));
            }
            var lines = files.SelectMany(ReadLines).ToArray();
            var sizes = string.Join(" ", files.Select(n => Path.GetFileName(n) + ":" + new FileInfo(n).Length));
            Assert.IsTrue(lines.Last().EndsWith(": 39" + text), sizes);
            Assert.IsTrue(files.Length >= 2, sizes);
            Assert.IsTrue(files[0].EndsWith("-0.log") && files[1].EndsWith("-1.log"), sizes);
            // A file passes the limit by at most one line (105 bytes here, after a 3-byte BOM).
            Assert.IsTrue(new FileInfo(files[0]).Length >= 2049 && new FileInfo(files[0]).Length < 2049 + 108, sizes);
        }

        [Test]
        public void DisposeStillWritesTheLineLoggedJustBefore()
        {
            logger.AddLog("first");
            WaitForLines(1);
            // The writer is waiting for work again when the last line comes.
            Thread.Sleep(100);
            logger.AddLog("last");
            logger.Dispose();

            Assert.AreEqual(2, WaitForLines(2).Sum(n => ReadLines(n).Length));
        }

        [Test]
        public void LogAvailableIsRaised()
        {
            // No file here: a writer still opening one after TearDown deletes the folder would
            // turn logging off for the whole process.
            logger.WriteToFile = false;
            OnLogAvailableEventArgs raised = null;
            logger.LogAvailable += (sender, e) => raised = e;

            logger.AddLog("hello", LoggingLevel.Level2);

            Assert.IsNotNull(raised);
            Assert.IsTrue(raised.Log.EndsWith(": hello\r\n"));
            Assert.AreEqual(LoggingLevel.Level2, raised.LoggingLevel);
        }

        [Test]
        public void ExceptionReportKeepsItsLevelDownToTheInnerException()
        {
            logger.WriteToFile = false;
            var raised = new System.Collections.Generic.List<OnLogAvailableEventArgs>();
            logger.LogAvailable += (sender, e) => raised.Add(e);

            logger.AddLog("failed", new InvalidOperationException("outer", new TimeoutException("inner")), LoggingLevel.Level3);

            Assert.IsTrue(raised.Any(n => n.Log.Contains("\tInner Exception")));
            Assert.IsTrue(raised.Any(n => n.Log.Contains("\tMessage: inner")));
            Assert.IsTrue(raised.All(n => n.LoggingLevel == LoggingLevel.Level3));
        }

        [Test]
        public void FileSizeLimitOf2048OrLessIsRejected()
        {
            Assert.Throws<ArgumentException>(() => logger.FileSizeLimit = 2048);
            Assert.AreEqual(1048575, logger.FileSizeLimit);
        }
    }
}
