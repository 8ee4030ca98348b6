using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using NUnit.Framework;
using ObdaLor.Api;
using ObdaLor.Api.CallBacks;
using ObdaLor.Protocol;

namespace ObdaLor.Tests.Api
{
    [TestFixture]
    public class FirmwareTests : ServerFixture
    {
        /// <summary>
        /// Temp file written once per fixture and shared by all three tests.
        /// </summary>
        private string file;

        [OneTimeSetUp]
        public void WriteFile()
        {
            file = Path.GetTempFileName();
            // The bytes vary with position, so SequenceEqual on the received update also catches
            // reordered parts.
            File.WriteAllBytes(file, Enumerable.Range(0, 2621440).Select(i => (byte)(i * 7)).ToArray());
        }

        [OneTimeTearDown]
        public void DeleteFile()
        {
            File.Delete(file);
        }

        [Test]
        public void UpdateGoesInAcknowledgedPartsWithProgress()
        {
            var terminal = StartTerminal("update1");
            var progress = new ConcurrentQueue<int>();
            TiaraServerManager.UpdateWorker worker = null;
            // The worker is captured inside the call, so its state can be queried after the result
            // event.
            var result = Reply<SetActionEventArgs>("UpdateResultEvent", () => worker = Server.UpdateSoftwareAsyncTask("update1", file, (s, e) => progress.Enqueue(e.Percent)).Result);
            Assert.IsTrue(result.Result);
            Assert.IsFalse(worker.IsFailed());
            Assert.AreEqual(3, terminal.UpdateParts);
            Assert.IsTrue(File.ReadAllBytes(file).SequenceEqual(terminal.Update.ToArray()));
            Assert.IsTrue(SpinWait.SpinUntil(() => progress.Count == 3, Wait));
            // Three parts at 40, 80 and 100 percent fit 1,048,576-byte parts: 1 MiB is 40% of 2.5
            // MiB and 2 MiB is 80%. AreEquivalent leaves the order unchecked.
            CollectionAssert.AreEquivalent(new[] { 40, 80, 100 }, progress);
        }

        [Test]
        public void RefusedChunkFailsTheUpdate()
        {
            var terminal = StartTerminal("update2");
            terminal.RejectUpdateChunks = true;
            var progress = new ConcurrentQueue<int>();
            TiaraServerManager.UpdateWorker worker = null;
            var result = Reply<SetActionEventArgs>("UpdateResultEvent", () => worker = Server.UpdateKernelAsyncTask("update2", file, (s, e) => progress.Enqueue(e.Percent)).Result);
            Assert.IsFalse(result.Result);
            Assert.IsTrue(worker.IsFailed());
            // A refused first chunk fails the update before any progress is reported.
            CollectionAssert.IsEmpty(progress);
        }

        [Test]
        public void MissingFileOrAckFailsTheUpdate()
        {
            TiaraServerManager.UpdateWorker worker = null;
            var result = Reply<SetActionEventArgs>("UpdateResultEvent", () => worker = Server.UpdateSoftwareAsyncTask("update3", file + ".missing", null).Result);
            Assert.IsFalse(result.Result);
            Assert.IsTrue(worker.IsFailed());

            // No terminal "update4" is connected, so nothing acknowledges the first chunk.
            TiaraSettings.Instance.UpdateAckTimeout = 500;
            try
            {
                result = Reply<SetActionEventArgs>("UpdateResultEvent", () => worker = Server.UpdateSoftwareAsyncTask("update4", file, null).Result);
                Assert.IsFalse(result.Result);
                Assert.IsTrue(SpinWait.SpinUntil(() => !worker.IsRunning(), Wait));
                Assert.IsTrue(worker.IsFailed());
                // Opening with FileShare.None throws if the stopped worker still holds the update
                // file open.
                using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            }
            finally
            {
                // Restored from a fresh TiaraSettings, because Instance is shared by every
                // fixture.
                TiaraSettings.Instance.UpdateAckTimeout = new TiaraSettings().UpdateAckTimeout;
            }
        }
    }
}
