using NUnit.Framework;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Models;

namespace ObdaLor.Tests.Api
{
    [TestFixture]
    public class RemoteHardwareTests : ServerFixture
    {
        private const string Name = "hardware1";

        [Test]
        public void HardwareRequestsAndFaceEnrollAnswerFromTheTerminal()
        {
            StartTerminal(Name);
            // User 5 with card C5 and one fingerprint template whose bytes must come back below.
            var user = new UserInfoModel(5, "Sara", null, 1, 2, false, false, false, null, null, null, new[] { "C5" },
                new[] { new FingerprintModel(1, 5, 0, 90, new byte[] { 1, 2, 3 }) }, null);
            Reply<UserActionEventArgs>("AddUserEvent", () => Server.AddUserAsyncTask(Name, user));

            var card = Reply<RemoteHardwareCardEventArgs>("RemoteHardwareCardEvent", () => Server.RemoteCardRequestAsyncTask(Name, 3));
            Assert.IsTrue(card.Result);
            // The request code passed in is echoed in the reply.
            Assert.AreEqual(3, card.RequestCode);
            Assert.AreEqual("C5", card.Card.CardNumber);
            var finger = Reply<RemoteHardwareFingerprintEventArgs>("RemoteHardwareFingerprintEvent", () => Server.RemoteFingerprintRequestAsyncTask(Name, 4));
            Assert.IsTrue(finger.Result);
            CollectionAssert.AreEqual(new byte[] { 1, 2, 3 }, finger.Fingerprint.Fingerprint);

            var enroll = Reply<UserActionEventArgs>("RemoteFaceEnrollEvent", () => Server.RemoteFaceEnrollAsyncTask(Name, new FaceEnrollModel(5, new byte[] { 9 })));
            Assert.IsTrue(enroll.Result);
            Assert.AreEqual(5, enroll.UserId.UserId);
            // The enrolled face shows up as the user's single face in a fresh user-info read.
            Assert.AreEqual(1, Reply<UserInfoEventArgs>("UserInfoEvent", () => Server.GetUserInfoAsyncTask(new UserIdModel(5), Name)).UserInfoModel.Faces.Length);
        }
    }
}
