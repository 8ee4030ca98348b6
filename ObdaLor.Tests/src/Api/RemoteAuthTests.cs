using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NUnit.Framework;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Definition;
using ObdaLor.Api.Models;
using TerminalStandIn;

namespace ObdaLor.Tests.Api
{
    [TestFixture]
    public class RemoteAuthTests : ServerFixture
    {
        private const string Name = "auth1";

        /// <summary>
        /// Hooks the terminal's AuthResponseReceived, makes the call, takes the first response the
        /// terminal receives, then unhooks.
        /// </summary>
        private static ResponseContainer Answer(Terminal terminal, Action call)
        {
            var answer = new TaskCompletionSource<ResponseContainer>();
            Action<Terminal, ResponseContainer> handler = (t, r) => answer.TrySetResult(r);
            terminal.AuthResponseReceived += handler;
            call();
            var result = Await(answer);
            terminal.AuthResponseReceived -= handler;
            return result;
        }

        [Test]
        public void TerminalRequestsRaiseEventsAndAnswersReachTheTerminal()
        {
            var terminal = StartTerminal(Name);
            // One container is reused for every verify kind; each event is checked on the field
            // its kind relies on, such as the card or the password.
            var request = new RemoteAuthRequestContainer(5, "C5", "1234", null, null);
            Assert.AreEqual(5, Reply<UserActionEventArgs>("RemoteAuthUserInfoRequestEvent", () => terminal.RequestAuthentication(RemoteAuthenticationCodes.UserInformation, new UserIdModel(5))).UserId.UserId);
            Assert.AreEqual(5, Reply<RemoteAuthRequestEventArgs>("RemoteAuthUserIdVerifyEvent", () => terminal.RequestAuthentication(RemoteAuthenticationCodes.VerifyUserId, request)).RemoteAuthRequestData.UserId);
            Assert.AreEqual("C5", Reply<RemoteAuthRequestEventArgs>("RemoteAuthCardVerifyEvent", () => terminal.RequestAuthentication(RemoteAuthenticationCodes.VerifyCard, request)).RemoteAuthRequestData.Card);
            Assert.AreEqual("1234", Reply<RemoteAuthRequestEventArgs>("RemoteAuthPasswordVerifyEvent", () => terminal.RequestAuthentication(RemoteAuthenticationCodes.VerifyPassword, request)).RemoteAuthRequestData.Password);
            Assert.AreEqual(Name, Reply<RemoteAuthRequestEventArgs>("RemoteAuthFingerprintVerifyEvent", () => terminal.RequestAuthentication(RemoteAuthenticationCodes.VerifyFingerprint, request)).TerminalName);
            Assert.AreEqual(Name, Reply<RemoteAuthRequestEventArgs>("RemoteAuthFaceVerifyEvent", () => terminal.RequestAuthentication(RemoteAuthenticationCodes.VerifyFace, request)).TerminalName);
            // The admin-exist request carries no payload; its event's only argument is the
            // DeviceSender, which Reply returns.
            Assert.AreEqual(Name, Reply<DeviceSender>("RemoteAuthAdminExistRequestEvent", () => terminal.RequestAuthentication(RemoteAuthenticationCodes.AdminExist, null)).TerminalName);

            var info = Answer(terminal, () => Server.RemoteAuthUserInformationAsyncTask(Name, new RemoteAuthUserInfoModel(5, "Sara", 1, 2, true, false, false, 0), true));
            Assert.AreEqual((byte)RemoteAuthenticationCodes.UserInformation, info.Command);
            // The payload is JSON, and its Name field must carry the name sent above.
            Assert.AreEqual("Sara", (string)Newtonsoft.Json.Linq.JObject.Parse(info.Payload)["Name"]);
            // Each row pairs a verify code with the device its answer must carry and the server
            // call that sends it; for example, the card answer is expected with
            // VerificationDevices.External.
            var verifies = new (RemoteAuthenticationCodes code, VerificationDevices device, Func<RemoteAuthResponseContainer, Task> call)[]
            {
                (RemoteAuthenticationCodes.VerifyUserId, VerificationDevices.Id, r => Server.RemoteAuthUserIdVerifyResultAsyncTask(Name, r)),
                (RemoteAuthenticationCodes.VerifyCard, VerificationDevices.External, r => Server.RemoteAuthCardVerifyAsyncTask(Name, r)),
                (RemoteAuthenticationCodes.VerifyPassword, VerificationDevices.Password, r => Server.RemoteAuthPasswordVerifyAsyncTask(Name, r)),
                (RemoteAuthenticationCodes.VerifyFingerprint, VerificationDevices.Fingerprint, r => Server.RemoteAuthFingerprintVerifyAsyncTask(Name, r)),
                (RemoteAuthenticationCodes.VerifyFace, VerificationDevices.Face, r => Server.RemoteAuthFaceVerifyAsyncTask(Name, r)),
            };
            foreach (var verify in verifies)
            {
                // Face gets a false result and the others true, so a negative answer is checked to
                // pass through as well.
                var answer = Answer(terminal, () => verify.call(new RemoteAuthResponseContainer(5, verify.code != RemoteAuthenticationCodes.VerifyFace)));
                Assert.AreEqual((byte)verify.code, answer.Command);
                Assert.AreEqual(verify.code != RemoteAuthenticationCodes.VerifyFace, answer.Result);
                // The container built here has no device, so the device must be set by the server
                // call that sends it.
                Assert.AreEqual((int)verify.device, JsonConvert.DeserializeObject<RemoteAuthResponseContainer>(answer.Payload).Device);
            }
            // The admin-existence answer is checked only for its command and a true result.
            var admin = Answer(terminal, () => Server.RemoteAuthAdminExistenceAsyncTask(Name, true));
            Assert.AreEqual((byte)RemoteAuthenticationCodes.AdminExist, admin.Command);
            Assert.IsTrue(admin.Result);
        }
    }
}
