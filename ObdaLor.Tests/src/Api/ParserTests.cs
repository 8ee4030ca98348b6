/*
 * Connects as a raw MQTT client under the terminal name and publishes hand-built JSON replies and
 * requests, to see which ones the server turns into events. Each batch ends with a marker reply
 * whose event is awaited, so a count of 1 means the batch itself raised nothing. The last two
 * tests check that update uploads fail on a mismatched acknowledgement or an empty file.
 */
using System.IO;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using NUnit.Framework;
using ObdaLor.Api;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Definition;
using ObdaLor.Api.Models;
using TerminalStandIn;

namespace ObdaLor.Tests.Api
{
    [TestFixture]
    public class ParserTests : ServerFixture
    {
        private const string Name = "parser1";
        /// <summary>
        /// One link for the whole fixture, connected once in Connect.
        /// </summary>
        private MqttLink link;

        [OneTimeSetUp]
        public void Connect()
        {
            // Waits for the connection-opened event, so the server knows this client before any
            // test publishes.
            Reply<DeviceInfoModel>("DeviceConnectionOpenedEvent", () => link = Link(Name));
        }

        private void Send(string topic, string json)
        {
            // Each topic prefix ends in a slash, and the client name completes it.
            link.Publish(topic + Name, Encoding.UTF8.GetBytes(json));
        }

        private static string Response(RequestCodes command, object payload)
        {
            // The payload is serialized on its own and carried as a JSON string inside the
            // container.
            return JsonConvert.SerializeObject(new ResponseContainer((byte)command, true, JsonConvert.SerializeObject(payload)));
        }

        /// <summary>
        /// Sends the messages, then one set-message reply, and returns how many events were raised.
        /// </summary>
        private int EventsFor(params (string topic, string json)[] messages)
        {
            var count = CountEvents();
            foreach (var message in messages)
            {
                Send(message.topic, message.json);
            }
            // The SetMessage reply is the marker; waiting for its event and then 300 ms gives
            // events from the earlier messages time to be counted.
            Reply<SetActionEventArgs>("SetMessageEvent", () => Send("/clients/responses/", Response(RequestCodes.SetMessage, null)));
            Thread.Sleep(300);
            return count.Value;
        }

        [Test]
        public void UnknownCommandsTopicsAndBadPayloadsRaiseNothing()
        {
            // None of the seven raises an event: LockDevice and Unknown replies, a reply on an
            // unhandled topic and on the live topic, malformed JSON on two topics, and an
            // authentication request with command 0x20.
            Assert.AreEqual(1, EventsFor(
                ("/clients/responses/", Response(RequestCodes.LockDevice, null)),
                ("/clients/responses/", Response(RequestCodes.Unknown, null)),
                ("/clients/other/", Response(RequestCodes.SetMessage, null)),
                ("/clients/responses/", "{not json"),
                ("/clients/live/", "{not json"),
                ("/clients/live/", Response(RequestCodes.SetMessage, null)),
                ("/clients/authentication/requests/", JsonConvert.SerializeObject(new RequestContainer(0x20, "")))));
            // An empty payload on the responses topic must not raise anything either.
            link.Publish("/clients/responses/" + Name, new byte[0]);
            Assert.AreEqual(1, EventsFor());
        }

        [Test]
        public void UserInformationRequestNeedsAPositiveId()
        {
            // The authentication request with command 0x00 and user id 0 raises no event.
            Assert.AreEqual(1, EventsFor(("/clients/authentication/requests/", JsonConvert.SerializeObject(new RequestContainer(0x00, JsonConvert.SerializeObject(new UserIdModel(0)))))));
        }

        [Test]
        public void HardwareAnswerIsRoutedByItsDevice()
        {
            var card = new RemoteHardwareResponse(new RemoteHardwareCard("77"), 1, (int)VerificationDevices.MifareCard, true);
            // Remote hardware replies are routed by their device field: a Mifare card goes to the
            // card event, a fingerprint to the fingerprint event, and a password to no event.
            Assert.AreEqual("77", Reply<RemoteHardwareCardEventArgs>("RemoteHardwareCardEvent", () => Send("/clients/responses/", Response(RequestCodes.RemoteHardwareAccess, card))).Card.CardNumber);
            var finger = new RemoteHardwareResponse(new RemoteHardwareFingerprint(new byte[] { 5 }, null), 2, (int)VerificationDevices.Fingerprint, true);
            Assert.AreEqual(2, Reply<RemoteHardwareFingerprintEventArgs>("RemoteHardwareFingerprintEvent", () => Send("/clients/responses/", Response(RequestCodes.RemoteHardwareAccess, finger))).RequestCode);
            var password = new RemoteHardwareResponse(new RemoteHardwareCard("78"), 3, (int)VerificationDevices.Password, true);
            Assert.AreEqual(1, EventsFor(("/clients/responses/", Response(RequestCodes.RemoteHardwareAccess, password))));
        }

        [Test]
        public void AcknowledgementWithWrongPartFailsTheUpload()
        {
            var file = Path.GetTempFileName();
            File.WriteAllBytes(file, new byte[100]);
            // Every packet the link receives is answered as a true acknowledgement of part 2, and
            // the upload is expected to fail on it.
            link.Received += p => Send("/clients/responses/", Response(RequestCodes.UpdateChunkAck, new ChunkedDataAck(true, 2)));
            // The subscription to this client's software update topic is what lets the link
            // receive the chunk.
            Assert.IsTrue(link.Subscribe("/clients/updates/software/" + Name));
            TiaraServerManager.UpdateWorker worker = null;
            Assert.IsFalse(Reply<SetActionEventArgs>("UpdateResultEvent", () => worker = Server.UpdateSoftwareAsyncTask(Name, file, null).Result).Result);
            Assert.IsTrue(worker.IsFailed());
            File.Delete(file);
        }

        [Test]
        public void EmptyUpdateFileFailsAtOnce()
        {
            var file = Path.GetTempFileName();
            TiaraServerManager.UpdateWorker worker = null;
            // GetTempFileName creates the file with no bytes, and the result event must report
            // failure for it.
            Assert.IsFalse(Reply<SetActionEventArgs>("UpdateResultEvent", () => worker = Server.UpdateSoftwareAsyncTask("nobody", file, null).Result).Result);
            Assert.IsTrue(worker.IsFailed());
            File.Delete(file);
        }
    }
}
