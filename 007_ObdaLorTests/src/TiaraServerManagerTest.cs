namespace ObdaLor.Tests
{
    using System.Threading;
    using NUnit.Framework;
    using ObdaLor.Api;
    using ObdaLor.Api.CallBacks;
    using ObdaLor.Api.Models;

    [TestFixture]
    public class TiaraServerManagerTest
    {
        
        private readonly TiaraServerManager serverManager;

        public TiaraServerManagerTest()
        {
            // Bootstrapper runs before the manager is constructed; the constructor then starts the
            // server, so every test in this fixture runs against a live server.
            TiaraServerManager.Bootstrapper();
            serverManager = new TiaraServerManager();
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

            // WaitOne has no timeout, so the test blocks until at least one device raises
            // DeviceInfoEvent.
            eventRaised.WaitOne();
                        
            serverManager.DeleteUserByIdAsyncTask("tiara1", new UserIdModel(1));

        }

    }
}
