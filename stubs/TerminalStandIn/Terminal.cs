// Stand-in for the terminal device: one terminal's state and its answers to the server's requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using ObdaLor.Api.Definition;
using ObdaLor.Api.Models;
using ObdaLor.Protocol.Messages;

namespace TerminalStandIn
{
    public class Terminal : IDisposable
    {
        private const int PageSize = 10;
        private const long DayMs = 86400000;
        private readonly string host;
        private readonly int port;
        private readonly object stateLock = new object();
        private readonly SortedDictionary<long, UserInfoModel> users = new SortedDictionary<long, UserInfoModel>();
        private readonly List<TrafficLogDataModel> trafficLogs = new List<TrafficLogDataModel>();
        private readonly List<TrafficLogDataModel> failLogs = new List<TrafficLogDataModel>();
        private readonly List<DeviceLogDataModel> deviceLogs = new List<DeviceLogDataModel>();
        private MqttLink link;
        private Timer liveTimer;
        private long date = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        private int clockType;
        private int dateType;
        private string timeZone = "Etc/UTC";
        private string serial;
        private MessageDataModel message;
        private TiaraSettingsModel settings = new TiaraSettingsModel();

        /// <summary>
        /// Raised for each answer the server sends on the terminal's authentication responses topic.
        /// </summary>
        public event Action<Terminal, ResponseContainer> AuthResponseReceived;

        /// <summary>
        /// Raised for each request and update chunk, after the terminal has handled it.
        /// </summary>
        public event Action<Terminal, string> Handled;

        public Terminal(string name, string host, int port, string version = "1.0.0")
        {
            Name = name;
            Version = version;
            serial = "SN-" + name;
            this.host = host;
            this.port = port;
            // A fresh terminal holds a few logs of its own.
            for (var i = 1; i <= 3; i++)
            {
                trafficLogs.Add(new TrafficLogDataModel(i, i, date - i * 60000, "1", 1, null, false));
                failLogs.Add(new TrafficLogDataModel(i, 0, date - i * 60000, "4", 1, null, false));
                deviceLogs.Add(new DeviceLogDataModel(i, date - i * 60000, "System", "Started"));
            }
        }

        public string Name { get; }
        public string Version { get; }
        public bool IsConnected => link != null && link.IsOpen;

        /// <summary>
        /// When set, each update chunk is answered with a refusal.
        /// </summary>
        public bool RejectUpdateChunks { get; set; }

        /// <summary>
        /// Bytes of the last update received, and how many parts it came in.
        /// </summary>
        public MemoryStream Update { get; private set; } = new MemoryStream();
        public int UpdateParts { get; private set; }

        public void Start()
        {
            link = new MqttLink(host, port);
            link.Received += OnReceived;
            var code = link.Connect(Name);
            if (code != 0)
            {
                throw new IOException("Connection refused with code " + code);
            }
            link.Subscribe("/clients/requests/" + Name, "/clients/updates/software/" + Name, "/clients/authentication/responses/" + Name);
            Respond(RequestCodes.GetDeviceInfo, true, DeviceInfo());
        }

        /// <summary>
        /// Sends a remote authentication request, as when a user presents himself at the terminal.
        /// </summary>
        public void RequestAuthentication(RemoteAuthenticationCodes code, object payload)
        {
            var json = JsonConvert.SerializeObject(new RequestContainer((byte)code, payload == null ? string.Empty : JsonConvert.SerializeObject(payload)));
            link.Publish("/clients/authentication/requests/" + Name, Encoding.UTF8.GetBytes(json));
        }

        public void Dispose()
        {
            liveTimer?.Dispose();
            link?.Dispose();
        }

        private DeviceInfoModel DeviceInfo()
        {
            return new DeviceInfoModel(host, Version, Name, "Normal", true);
        }

        private void Respond(RequestCodes command, bool result, object payload, string topic = "/clients/responses/")
        {
            var json = JsonConvert.SerializeObject(new ResponseContainer((byte)command, result, payload == null ? string.Empty : JsonConvert.SerializeObject(payload)));
            link.Publish(topic + Name, Encoding.UTF8.GetBytes(json));
        }

        private void OnReceived(TiaraMsgPublish publish)
        {
            try
            {
                if (publish.Topic.StartsWith("/clients/updates/"))
                {
                    OnUpdateChunk(publish.Message);
                    return;
                }
                var json = Encoding.UTF8.GetString(publish.Message);
                if (publish.Topic.StartsWith("/clients/authentication/"))
                {
                    var answer = JsonConvert.DeserializeObject<ResponseContainer>(json);
                    AuthResponseReceived?.Invoke(this, answer);
                    Handled?.Invoke(this, "authentication answer " + (RemoteAuthenticationCodes)answer.Command + ": " + answer.Result + " " + answer.Payload);
                    return;
                }
                var request = JsonConvert.DeserializeObject<RequestContainer>(json);
                lock (stateLock)
                {
                    OnRequest((RequestCodes)request.Command, request.Payload);
                }
                Handled?.Invoke(this, "request " + (RequestCodes)request.Command);
            }
            catch (Exception ex)
            {
                Handled?.Invoke(this, "unreadable message on " + publish.Topic + ": " + ex.Message);
            }
        }

        private T Read<T>(string payload)
        {
            return JsonConvert.DeserializeObject<T>(payload ?? string.Empty);
        }

        private void OnRequest(RequestCodes command, string payload)
        {
            switch (command)
            {
                case RequestCodes.GetDeviceInfo:
                    Respond(command, true, DeviceInfo());
                    break;
                case RequestCodes.GetDateTimeInfo:
                    Respond(command, true, new DeviceDateTimeInfoModel(new DateModel(date), new DeviceTimeZoneModel(timeZone), new DateTypeModel { DateType = dateType }, new ClockTypeModel { ClockType = clockType }));
                    break;
                case RequestCodes.SetDate:
                    date = Read<DateModel>(payload).Date - Read<DateModel>(payload).Date % DayMs + date % DayMs;
                    Respond(command, true, null);
                    break;
                case RequestCodes.SetTime:
                    var time = Read<TimeModel>(payload);
                    date = date - date % DayMs + ((time.Hour * 60L + time.Minute) * 60 + time.Second) * 1000;
                    Respond(command, true, null);
                    break;
                case RequestCodes.SetDateType:
                    dateType = Read<DateTypeModel>(payload).DateType;
                    Respond(command, true, null);
                    break;
                case RequestCodes.SetClockType:
                    clockType = Read<ClockTypeModel>(payload).ClockType;
                    Respond(command, true, null);
                    break;
                case RequestCodes.SetTimeZone:
                    timeZone = Read<DeviceTimeZoneModel>(payload).TimeZone;
                    Respond(command, !string.IsNullOrEmpty(timeZone), null);
                    break;
                case RequestCodes.GetVersionInfo:
                    Respond(command, true, new VersionInfoModel(1, Version, "StandIn", "1.0"));
                    break;
                case RequestCodes.GetStorageInfo:
                    Respond(command, true, new DeviceStorageModel(users.Count, trafficLogs.Count, trafficLogs.Count(l => !l.Sync), failLogs.Count, deviceLogs.Count,
                        users.Values.Sum(u => u.Fingerprints?.Length ?? 0), users.Values.Sum(u => u.Faces?.Length ?? 0), 1000000, users.Count, 1000000 - users.Count));
                    break;
                case RequestCodes.GetSerial:
                    Respond(command, true, new DeviceSerialModel(serial));
                    break;
                case RequestCodes.SetSerial:
                    serial = Read<DeviceSerialModel>(payload).Serial;
                    Respond(command, true, null);
                    break;
                case RequestCodes.SetMessage:
                    message = Read<MessageDataModel>(payload);
                    Respond(command, message != null, null);
                    break;
                case RequestCodes.GetAllSettings:
                    Respond(command, true, settings);
                    break;
                case RequestCodes.SetAllSettings:
                    settings = Read<TiaraSettingsModel>(payload);
                    Respond(command, settings != null, null);
                    break;
                case RequestCodes.Reboot:
                    Respond(command, true, null);
                    break;
                case RequestCodes.GetUserIds:
                    Respond(command, true, new UserListModel(users.Keys.ToArray()));
                    break;
                case RequestCodes.GetUserInformation:
                    {
                        var id = Read<UserIdModel>(payload).UserId;
                        Respond(command, users.TryGetValue(id, out var user), user);
                        break;
                    }
                case RequestCodes.AddUser:
                case RequestCodes.UpdateUser:
                    {
                        var user = Read<UserInfoModel>(payload);
                        // A new id may only be added, a known one only updated.
                        var ok = users.ContainsKey(user.Id) == (command == RequestCodes.UpdateUser);
                        if (ok)
                        {
                            users[user.Id] = user;
                        }
                        Respond(command, ok, new UserIdModel(user.Id));
                        break;
                    }
                case RequestCodes.DeleteUser:
                    {
                        var id = Read<UserIdModel>(payload).UserId;
                        Respond(command, users.Remove(id), new UserIdModel(id));
                        break;
                    }
                case RequestCodes.DeleteAllUsers:
                    users.Clear();
                    Respond(command, true, null);
                    break;
                case RequestCodes.GetMassUserInformation:
                case RequestCodes.GetMassUserInformationSummary:
                    {
                        var range = Read<MassUserIdModel>(payload);
                        var found = users.Values.Where(u => u.Id >= range.StartId && u.Id <= range.EndId).ToArray();
                        if (command == RequestCodes.GetMassUserInformation)
                        {
                            Respond(command, true, new MassUserInfoModel(found));
                        }
                        else
                        {
                            Respond(command, true, new MassUserInfoSummaryModel(found.Select(u => new UserInfoSummaryModel(u.Id, u.Name, u.VerificationType, u.OpenRelay1, u.OpenRelay2, u.Locked, u.Level,
                                u.StartDate, u.EndDate, !string.IsNullOrEmpty(u.Password), u.Cards?.Length ?? 0, u.Fingerprints?.Length ?? 0, u.Faces?.Length ?? 0)).ToArray()));
                        }
                        break;
                    }
                case RequestCodes.AddMassUserInformation:
                    {
                        var added = Read<MassUserInfoModel>(payload).UserInfoModels ?? new UserInfoModel[0];
                        foreach (var user in added)
                        {
                            users[user.Id] = user;
                        }
                        Respond(command, added.Length > 0, null);
                        break;
                    }
                case RequestCodes.DeleteMassUserInformation:
                    {
                        var ids = Read<MassUserRemoveModel>(payload).UserIds ?? new long[0];
                        Respond(command, ids.Count(id => users.Remove(id)) == ids.Length, null);
                        break;
                    }
                case RequestCodes.GetTrafficLog:
                case RequestCodes.GetRemainedTrafficLog:
                    Respond(command, true, Page(trafficLogs, Read<LogRequestModel>(payload), command == RequestCodes.GetRemainedTrafficLog));
                    break;
                case RequestCodes.GetFailedLog:
                case RequestCodes.GetRemainedFailedLog:
                    Respond(command, true, Page(failLogs, Read<LogRequestModel>(payload), command == RequestCodes.GetRemainedFailedLog));
                    break;
                case RequestCodes.MarkTrafficLogSynced:
                case RequestCodes.MarkFailedLogSynced:
                    Respond(command, MarkSynced(command == RequestCodes.MarkTrafficLogSynced ? trafficLogs : failLogs, new[] { Read<IdModel>(payload).Id }), null);
                    break;
                case RequestCodes.MassMarkTrafficLogSynced:
                case RequestCodes.MassMarkFailedLogSynced:
                    Respond(command, MarkSynced(command == RequestCodes.MassMarkTrafficLogSynced ? trafficLogs : failLogs, Read<TrafficLogSyncMarkModel>(payload).Ids ?? new long[0]), null);
                    break;
                case RequestCodes.GetDeviceLog:
                    {
                        var request = Read<DeviceLogRequestModel>(payload);
                        var logs = deviceLogs.Where(l => l.Time >= request.StartDate && (request.EndDate <= 0 || l.Time <= request.EndDate)).ToList();
                        Respond(command, true, new DeviceLogModel(logs.Skip(request.Page * PageSize).Take(PageSize).ToArray(), (logs.Count + PageSize - 1) / PageSize, request.StartDate, request.EndDate, request.Page));
                        break;
                    }
                case RequestCodes.DeleteDeviceLog:
                    deviceLogs.Clear();
                    Respond(command, true, null);
                    break;
                case RequestCodes.RemoteHardwareAccess:
                    {
                        // The terminal reads what its first enrolled user would present.
                        var request = Read<RemoteHardwareRequest>(payload);
                        if (request.Device == (int)VerificationDevices.Fingerprint)
                        {
                            var template = users.Values.SelectMany(u => u.Fingerprints ?? new FingerprintModel[0]).FirstOrDefault()?.Template;
                            Respond(command, true, new RemoteHardwareResponse(new RemoteHardwareFingerprint(template, null), request.RequestCode, request.Device, template != null));
                        }
                        else
                        {
                            var card = users.Values.SelectMany(u => u.Cards ?? new string[0]).FirstOrDefault();
                            Respond(command, true, new RemoteHardwareResponse(new RemoteHardwareCard(card), request.RequestCode, request.Device, card != null));
                        }
                        break;
                    }
                case RequestCodes.RemoteFaceEnroll:
                    {
                        var face = Read<FaceEnrollModel>(payload);
                        var ok = users.TryGetValue(face.UserId, out var user) && face.FaceImage1 != null;
                        if (ok)
                        {
                            user.Faces = (user.Faces ?? new FaceModel[0]).Concat(new[] { new FaceModel(user.Faces?.Length ?? 0, user.Id, null, face.FaceImage1) }).ToArray();
                        }
                        Respond(command, ok, new UserIdModel(face.UserId));
                        break;
                    }
                case RequestCodes.GetRealTimeTrafficLog:
                    liveTimer?.Dispose();
                    liveTimer = new Timer(_ => SendLiveTraffic(), null, 200, 500);
                    break;
                case RequestCodes.StopRealTimeTrafficLog:
                    liveTimer?.Dispose();
                    liveTimer = null;
                    break;
                default:
                    Respond(command, false, null);
                    break;
            }
        }

        private static TrafficLogModel Page(List<TrafficLogDataModel> logs, LogRequestModel request, bool remainedOnly)
        {
            var found = logs.Where(l => (!remainedOnly || !l.Sync) && (request.UserId <= 0 || l.UserId == request.UserId)
                && l.Time >= request.StartDate && (request.EndDate <= 0 || l.Time <= request.EndDate)).ToList();
            return new TrafficLogModel(request.UserId, request.StartDate, request.EndDate, request.Page, (found.Count + PageSize - 1) / PageSize,
                found.Skip(request.Page * PageSize).Take(PageSize).ToArray());
        }

        private static bool MarkSynced(List<TrafficLogDataModel> logs, long[] ids)
        {
            var marked = logs.Where(l => ids.Contains(l.Id)).ToList();
            marked.ForEach(l => l.Sync = true);
            return marked.Count == ids.Length && ids.Length > 0;
        }

        /// <summary>
        /// While live traffic is on, the terminal reports each pass of its first user as it happens.
        /// </summary>
        private void SendLiveTraffic()
        {
            try
            {
                LiveTrafficModel live;
                lock (stateLock)
                {
                    var userId = users.Keys.FirstOrDefault();
                    date += 1000;
                    live = new LiveTrafficModel(trafficLogs.Count + 1, userId, date, "1", 1, null, false, users.ContainsKey(userId));
                    trafficLogs.Add(live);
                }
                Respond(RequestCodes.GetRealTimeTrafficLog, true, live, "/clients/live/");
            }
            catch (Exception)
            {
                liveTimer?.Dispose();
            }
        }

        private void OnUpdateChunk(byte[] chunk)
        {
            // Header: size of header, total size (big-endian), part, last-part flag, update type.
            var part = (chunk[5] << 8) | chunk[6];
            var size = (chunk[1] << 24) | (chunk[2] << 16) | (chunk[3] << 8) | chunk[4];
            var ok = !RejectUpdateChunks && size == chunk.Length && chunk[0] == 10 && (part == 1 || part == UpdateParts + 1);
            if (ok)
            {
                if (part == 1)
                {
                    Update = new MemoryStream();
                }
                Update.Write(chunk, 10, chunk.Length - 10);
                UpdateParts = part;
            }
            Respond(RequestCodes.UpdateChunkAck, ok, new ChunkedDataAck(ok, part));
            if (ok && chunk[7] == 1)
            {
                Respond(RequestCodes.UpdateResult, true, null);
            }
            Handled?.Invoke(this, "update part " + part + (ok ? " accepted" : " refused"));
        }
    }
}
