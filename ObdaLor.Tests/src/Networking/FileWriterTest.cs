namespace ObdaLor.Tests.Networking
{
    using System.IO;
    using System.Text;
    using App.Networking;
    using NUnit.Framework;

    [TestFixture]
    public class FileWriterTest
    {
        private string path;

        [SetUp]
        public void SetUp()
        {
            // GetTempFileName creates the file. "old" is written so that replacing and appending
            // give different results.
            path = Path.GetTempFileName();
            File.WriteAllText(path, "old");
        }

        [TearDown]
        public void TearDown()
        {
            File.Delete(path);
        }

        private static void Write(FileWriter writer, string text)
        {
            writer.Write(Encoding.ASCII.GetBytes(text));
            // Closed before the test reads the file.
            writer.Close();
        }

        [Test]
        public void Create_ReplacesTheContent()
        {
            Write(new FileWriter(path), "new");

            Assert.That(File.ReadAllText(path), Is.EqualTo("new"));
        }

        [Test]
        public void Append_KeepsTheContent()
        {
            Write(new FileWriter(path, true), "+new");

            Assert.That(File.ReadAllText(path), Is.EqualTo("old+new"));
        }

        [Test]
        public void APathThatCannotBeOpened_ThrowsIOException()
        {
            // The path lies below a file, so no directory can hold it and opening must throw
            // IOException.
            Assert.Throws<IOException>(() => new FileWriter(Path.Combine(path, "below-a-file.txt")));
        }
    }
}
