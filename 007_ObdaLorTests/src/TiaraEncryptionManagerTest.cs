namespace ObdaLor.Tests
{
    using System.Threading.Tasks;
    using NUnit.Framework;
    using ObdaLor.Api;

    [TestFixture]
    public class TiaraEncryptionManagerTest
    {
        
        private readonly TiaraEncryptionManager tiaraEncryptionManager;

        public TiaraEncryptionManagerTest()
        {
            // Uses the shared singleton rather than a new instance.
            tiaraEncryptionManager = TiaraEncryptionManager.Instance;
        }

        [Test]
        public async Task LogFileDecryptionTest()
        {
            // Both paths are absolute on drive D, so this test only passes on a machine where the
            // encrypted log exists there and the output can be written.
            var inputFilePath = @"D:\log.pgp";
            var outputFilePath = @"D:\log.txt";

            var result = await tiaraEncryptionManager.DecryptLogFileAsync(inputFilePath, outputFilePath);

            Assert.IsTrue(result);
        }

    }
}
