namespace ObdaLor.Tests
{
    using System.Threading;
    using System.Threading.Tasks;
    using NUnit.Framework;
    using ObdaLor.Api;
    using ObdaLor.Api.CallBacks;
    using ObdaLor.Api.Models;
    using ObdaLor.Protocol;
    using TerminalStandIn;

    [TestFixture]
    public class TiaraServerManagerTest
    {
        
        private readonly TiaraServerManager serverManager;
        private readonly int port = Api.ServerFixture.FreePort();

        public TiaraServerManagerTest()
        {
            // Bootstrapper runs before the manager is constructed; the server is then started on a
            // free loopback port, so every test in this fixture runs against a live server.
            TiaraServerManager.Bootstrapper();
            serverManager = new TiaraServerManager(TiaraSettings.Instance);
            serverManager.Start();
        }

        [Test]
        public void UserDeleteTest()
        {
            var eventRaised = new ManualResetEvent(false);

            serverManager.DeviceInfoEvent += (sender, args) =>
            {
                eventRaised.Set();
            };

            var deleted = new TaskCompletionSource<UserActionEventArgs>();
            serverManager.DeleteUserEvent += (sender, args) => deleted.TrySetResult(args);

            // The terminal stand-in sends its device info once connected; the wait is bounded.
            using (var terminal = new Terminal("tiara1", "127.0.0.1", port))
            {
                terminal.Start();
                Assert.IsTrue(eventRaised.WaitOne(5000));

                Assert.IsTrue(serverManager.DeleteUserByIdAsyncTask("tiara1", new UserIdModel(1)).Wait(5000));
                Assert.IsTrue(deleted.Task.Wait(5000));
                Assert.AreEqual("tiara1", deleted.Task.Result.TerminalName);
                Assert.AreEqual(1, deleted.Task.Result.UserId.UserId);
            }

        }

        [OneTimeTearDown]
        public void StopServer()
        {
            serverManager.Dispose();
        }
    }
}
