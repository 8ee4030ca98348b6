namespace ObdaLor.Tests
{
    using System.IO;
    using System.Threading.Tasks;
    using NUnit.Framework;
    using ObdaLor.Api;

    [TestFixture]
    public class TiaraEncryptionManagerTest
    {
        // The text of the logs in data/Encryption: log.pgp is encrypted for the server key and signed
        // with the terminal key, log-other-signer.pgp is signed with a key the manager does not know.
        private const string LogText = "2026-12-13 12:00:00 INFO terminal started\n2026-12-13 12:00:05 WARN door open\n";

        private readonly TiaraEncryptionManager tiaraEncryptionManager;

        public TiaraEncryptionManagerTest()
        {
            // Uses the shared singleton rather than a new instance.
            tiaraEncryptionManager = TiaraEncryptionManager.Instance;
        }

        [Test]
        public async Task LogFileDecryptionTest()
        {
            // Absolute paths on drive D under Windows; under Mono with MONO_IOMAP=all they name D:/log.pgp and
            // D:/log.txt in the working directory, the test output folder, where the build copies the log.
            var inputFilePath = @"D:\log.pgp";
            var outputFilePath = @"D:\log.txt";

            var result = await tiaraEncryptionManager.DecryptLogFileAsync(inputFilePath, outputFilePath);

            Assert.IsTrue(result);
            Assert.AreEqual(LogText, File.ReadAllText(outputFilePath));
        }

        [Test]
        public async Task LogStreamDecryptionLeavesOutputOpenTest()
        {
            using (var input = File.OpenRead(DataPath("log.pgp")))
            using (var output = new MemoryStream())
            {
                Assert.IsTrue(await tiaraEncryptionManager.DecryptLogStreamAsync(input, output));
                Assert.AreEqual(LogText, System.Text.Encoding.UTF8.GetString(output.ToArray()));
                Assert.IsTrue(output.CanWrite);
            }
        }

        [Test]
        public void ConcurrentDecryptionsEachGetTheirLogTest()
        {
            var log = File.ReadAllBytes(DataPath("log.pgp"));
            var texts = new string[40];
            Parallel.For(0, texts.Length, i =>
            {
                var output = new MemoryStream();
                if (tiaraEncryptionManager.DecryptLogStreamAsync(new MemoryStream(log), output).Result)
                    texts[i] = System.Text.Encoding.UTF8.GetString(output.ToArray());
            });
            Assert.That(texts, Is.All.EqualTo(LogText));
        }

        [Test]
        public async Task UnverifiableLogsGiveFalseTest()
        {
            Assert.IsFalse(await tiaraEncryptionManager.DecryptLogFileAsync(DataPath("log-other-signer.pgp"), @"D:\log.txt"));
            Assert.IsFalse(await tiaraEncryptionManager.DecryptLogFileAsync(DataPath("missing.pgp"), @"D:\log.txt"));
            Assert.IsFalse(await tiaraEncryptionManager.DecryptLogFileAsync("", @"D:\log.txt"));

            var tampered = File.ReadAllBytes(DataPath("log.pgp"));
            tampered[tampered.Length / 2] ^= 1;
            Assert.IsFalse(await tiaraEncryptionManager.DecryptLogStreamAsync(new MemoryStream(tampered), new MemoryStream()));
        }

        private static string DataPath(string name)
        {
            return Path.Combine(TestContext.CurrentContext.TestDirectory, "data", "Encryption", name);
        }

    }
}
