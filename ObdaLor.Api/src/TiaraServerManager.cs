using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;
using NodaTime.TimeZones;
using nsoftware.IPWorksZip;
using Newtonsoft.Json;
using ObdaLor.Api.CallBacks;
using ObdaLor.Api.Definition;
using ObdaLor.Api.Helpers;
using ObdaLor.Api.Internals;
using ObdaLor.Api.Models;
using ObdaLor.Protocol;
using ObdaLor.Protocol.Communication;
using ObdaLor.Protocol.Helpers;
using ObdaLor.Protocol.Intermediates;
using ObdaLor.Protocol.Net;
using ObdaLor.Protocol.Utility;
using ObdaLor.Protocol.Managers;

namespace ObdaLor.Api
{
    /// <summary>
    /// Main class to use ObdaLor ServerApi
    /// </summary>
    [System.Diagnostics.DebuggerStepThrough]
    public class TiaraServerManager : IDisposable
    {
        #region Fields
        private readonly TiaraBroker tiaraBroker;
        private readonly Regex responsesRegex;
        private readonly Regex liveTrafficRegex;
        private readonly Regex remoteAuthRequestsRegex;
        private readonly Zipstream zipStream;
        private readonly Subject<ChunkDataAckContainer> chunkedDataAckPublisher;
        private readonly TiaraSettings settings;
        #endregion

        #region Events
        /// <summary>
        /// Occurs when device information is received.
        /// </summary>
        public event DeviceInfoEventHandler DeviceInfoEvent;
        public delegate void DeviceInfoEventHandler(object sender, DeviceInfoEventArgs args);
        /// <summary>
        /// Occurs when live traffic log is received.
        /// </summary>
        public event LiveTrafficLogEventHandler LiveTrafficLogEvent;
        public delegate void LiveTrafficLogEventHandler(object sender, LiveTrafficEventArgs args);

        /// <summary>
        /// Occurs when SetTime action result is received.
        /// </summary>
        public event SetActionEventHandler SetTimeEvent;
        /// <summary>
        /// Occurs when SetDate action result is received.
        /// </summary>
        public event SetActionEventHandler SetDateEvent;
        /// <summary>
        /// Occurs when SetDateTime action result is received.
        /// </summary>
        public event SetActionEventHandler SetDateTimeEvent;
        /// <summary>
        /// Occurs when SetClockType action result is received.
        /// </summary>
        public event SetActionEventHandler SetClockTypeEvent;
        /// <summary>
        /// Occurs when SetDateType action result is received.
        /// </summary>
        public event SetActionEventHandler SetDateTypeEvent;
        public delegate void SetActionEventHandler(object sender, SetActionEventArgs args);

        /// <summary>
        /// Occurs when a list of users existing their ids are received.
        /// </summary>
        public event UserListEventHandler UserListEvent;
        public delegate void UserListEventHandler(object sender, UserListEventArgs args);
        /// <summary>
        /// Occurs when requested data about a specific user id is received.
        /// </summary>
        public event UserInfoEventHandler UserInfoEvent;
        public delegate void UserInfoEventHandler(object sender, UserInfoEventArgs args);
        /// <summary>
        /// Occurs when DeleteAllUsers action result is received.
        /// </summary>
        public event SetActionEventHandler DeleteAllUsersEvent;
        /// <summary>
        /// Occurs when AddUser action result is received.
        /// </summary>
        public event UserActionEventHandler AddUserEvent;
        /// <summary>
        /// Occurs when UpdateUser action result is received.
        /// </summary>
        public event UserActionEventHandler UpdateUserEvent;
        public delegate void UserActionEventHandler(object sender, UserActionEventArgs args);

        /// <summary>
        /// Occurs when requested data about multiple user information is received.
        /// </summary>
        public event MassUserInfoEventHandler MassUserInfoEvent;
        public delegate void MassUserInfoEventHandler(object sender, MassUserInfoEventArgs args);
        /// <summary>
        /// Occurs when a mass user info summary is received.
        /// </summary>
        public event MassUserInfoSummaryEventHandler MassUserInfoSummaryEvent;
        public delegate void MassUserInfoSummaryEventHandler(object sender, MassUserInfoSummaryEventArgs args);
        /// <summary>
        /// Occurs when MassUserRemove action result is received.
        /// </summary>
        public event MassUserActionEventHandler MassUserRemoveEvent;
        /// <summary>
        /// Occurs when MassUserInsert action result is received.
        /// </summary>
        public event MassUserActionEventHandler MassUserInsertEvent;
        public delegate void MassUserActionEventHandler(object sender, MassUserActionEventArgs args);

        /// <summary>
        /// Occurs when requested traffic logs are received.
        /// </summary>
        public event LogRequestEventHandler TrafficLogEvent;
        /// <summary>
        /// Occurs when requested device remained traffic log is received.
        /// </summary>
        public event LogRequestEventHandler RemainedTrafficLogEvent;
        /// <summary>
        /// Occurs when MarkTrafficLogSynced action result is received.
        /// </summary>
        public event SetActionEventHandler MarkTrafficLogSyncedEvent;
        /// <summary>
        /// Occurs when BatchMarkTrafficLogSynced action result is received.
        /// </summary>
        public event SetActionEventHandler BatchMarkTrafficLogSyncedEvent;
        /// <summary>
        /// Occurs when requested fail logs are received.
        /// </summary>
        public event LogRequestEventHandler FailLogEvent;
        /// <summary>
        /// Occurs when requested device remained fail log is received.
        /// </summary>
        public event LogRequestEventHandler RemainedFailLogEvent;
        /// <summary>
        /// Occurs when MarkFailLogSynced action result is received.
        /// </summary>
        public event SetActionEventHandler MarkFailLogSyncedEvent;
        /// <summary>
        /// Occurs when BatchMarkFailLogSynced action result is received.
        /// </summary>
        public event SetActionEventHandler BatchMarkFailLogSyncedEvent;
        public delegate void LogRequestEventHandler(object sender, LogRequestEventArgs args);
        /// <summary>
        /// Occurs when requested device log is received.
        /// </summary>
        public event DeviceLogEventHandler DeviceLogEvent;
        public delegate void DeviceLogEventHandler(object sender, DeviceLogEventArgs args);
        /// <summary>
        /// Occurs when DeviceLogDelete action result is received.
        /// </summary>
        public event SetActionEventHandler DeviceLogDeleteEvent;

        /// <summary>
        /// Occurs when requested device information is received.
        /// </summary>
        public event VersionInfoEventHandler VersionInfoEvent;
        public delegate void VersionInfoEventHandler(object sender, VersionInfoEventArgs args);

        /// <summary>
        /// Occurs when UpdateResult action result is received.
        /// </summary>
        public event SetActionEventHandler UpdateResultEvent;

        /// <summary>
        /// Occurs when SetMessage action result is received.
        /// </summary>
        public event SetActionEventHandler SetMessageEvent;

        /// <summary>
        /// Occurs when a new device is ready to communicate with.
        /// </summary>
        public event DeviceConnectionOpenedEventHandler DeviceConnectionOpenedEvent;
        public delegate void DeviceConnectionOpenedEventHandler(DeviceInfoModel device);
        /// <summary>
        /// Occurs when a device is disconnected from server.
        /// </summary>
        public event DeviceConnectionClosedEventHandler DeviceConnectionClosedEvent;
        public delegate void DeviceConnectionClosedEventHandler(object sender);

        /// <summary>
        /// Occurs when SetSerial action result is received.
        /// </summary>
        public event SetActionEventHandler SetSerialEvent;
        /// <summary>
        /// Occurs when requested device storage info is received.
        /// </summary>
        public event DeviceStorageInfoEventHandler StorageInfoEvent;
        public delegate void DeviceStorageInfoEventHandler(object sender, DeviceStorageInfoEventArgs args);
        /// <summary>
        /// Occurs when requested device serial is received.
        /// </summary>
        public event DeviceSerialEventHandler GetSerialEvent;
        public delegate void DeviceSerialEventHandler(object sender, DeviceSerialEventArgs args);
        /// <summary>
        /// Occurs when requested device date and time info is received.
        /// </summary>
        public event DeviceDateTimeInfoEventHandler GetDateTimeInfoEvent;
        public delegate void DeviceDateTimeInfoEventHandler(object sender, DeviceDateTimeInfoEventArgs args);
        /// <summary>
        /// Occurs when DeleteUserById action result is received.
        /// </summary>
        public event UserActionEventHandler DeleteUserEvent;

        /// <summary>
        /// Occurs when a remote user id authentication is requested.
        /// </summary>
        public event RemoteAuthRequestEventHandler RemoteAuthUserIdVerifyEvent;
        /// <summary>
        /// Occurs when a remote card authentication is requested.
        /// </summary>
        public event RemoteAuthRequestEventHandler RemoteAuthCardVerifyEvent;
        /// <summary>
        /// Occurs when a remote password authentication is requested.
        /// </summary>
        public event RemoteAuthRequestEventHandler RemoteAuthPasswordVerifyEvent;
        /// <summary>
        /// Occurs when a remote fingerprint authentication is requested.
        /// </summary>
        public event RemoteAuthRequestEventHandler RemoteAuthFingerprintVerifyEvent;
        /// <summary>
        /// Occurs when a remote face authentication is requested
        /// </summary>
        public event RemoteAuthRequestEventHandler RemoteAuthFaceVerifyEvent;
        public delegate void RemoteAuthRequestEventHandler(object sender, RemoteAuthRequestEventArgs args);
        /// <summary>
        /// Occurs when a user information is requested remotely.
        /// </summary>
        public event UserActionEventHandler RemoteAuthUserInfoRequestEvent;
        /// <summary>
        /// Occurs when a remote admin existence inquery is requested.
        /// </summary>
        public event RemoteAuthAdminExistEventHandler RemoteAuthAdminExistRequestEvent;
        public delegate void RemoteAuthAdminExistEventHandler(object sender);

        /// <summary>
        /// Occurs when a remote api request fingerprint is requested.
        /// </summary>
        public event RemoteHardwareFingerprintEventHandler RemoteHardwareFingerprintEvent;
        public delegate void RemoteHardwareFingerprintEventHandler(object sender, RemoteHardwareFingerprintEventArgs args);
        /// <summary>
        /// Occurs when a remote api request card is requested.
        /// </summary>
        public event RemoteHardwareCardEventHandler RemoteHardwareCardEvent;
        public delegate void RemoteHardwareCardEventHandler(object sender, RemoteHardwareCardEventArgs args);

        /// <summary>
        /// Occurs when SetTimeZone action result is received.
        /// </summary>
        public event SetActionEventHandler SetTimeZoneEvent;

        /// <summary>
        /// Occurs when TiaraSettings is received.
        /// </summary>
        public event TiaraSettingsEventHandler TiaraSettingsEvent;
        public delegate void TiaraSettingsEventHandler(object sender, TiaraSettingsEventArgs args);
        /// <summary>
        /// Occurs when SetTiaraSettings is received.
        /// </summary>
        public event SetActionEventHandler SetTiaraSettingsEvent;

        /// <summary>
        /// Occurs when Reboot is received.
        /// </summary>
        public event SetActionEventHandler RebootEvent;

        /// <summary>
        /// Occurs when RemoteFaceEnroll is received.
        /// </summary>
        public event UserActionEventHandler RemoteFaceEnrollEvent;

        public delegate void ProgressInfoEventHandler(object sender, ProgressInfoEventArgs args);

        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="TiaraServerManager"/> class.
        /// </summary>
        public TiaraServerManager()
            : this(commLayer: new TiaraTcpCommunicationLayer(port: 1883), settings: TiaraSettings.Instance)
        { }
        public TiaraServerManager(TiaraUacManager tiaraUacManager)
            : this(commLayer: new TiaraTcpCommunicationLayer(port: 1883), settings: TiaraSettings.Instance, tiaraUacManager)
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TiaraServerManager"/> class.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public TiaraServerManager(TiaraSettings settings)
            : this(commLayer: new TiaraTcpCommunicationLayer(port: settings.Port), settings: settings)
        { }
        public TiaraServerManager(TiaraSettings settings, TiaraUacManager tiaraUacManager)
            : this(commLayer: new TiaraTcpCommunicationLayer(port: settings.Port), settings: settings, tiaraUacManager)
        {
        }

        /// <summary>
        /// The certificate constructors use TLS on port 8883. When no timeout is given, the connect
        /// timeout is 0, and no validation or selection callbacks are set.
        /// </summary>
        public TiaraServerManager(X509Certificate serverCert, TiaraSslProtocols sslProtocol)
            : this(commLayer: new TiaraTcpCommunicationLayer(8883, true, serverCert, sslProtocol, 0, null, null), settings: TiaraSettings.Instance)
        { }

        public TiaraServerManager(X509Certificate serverCert, TiaraSslProtocols sslProtocol, int connectTimeout)
            : this(commLayer: new TiaraTcpCommunicationLayer(8883, true, serverCert, sslProtocol, connectTimeout, null, null), settings: TiaraSettings.Instance)
        { }

        public TiaraServerManager(X509Certificate serverCert, TiaraSslProtocols sslProtocol, System.Net.Security.RemoteCertificateValidationCallback userCertificateValidationCallback, System.Net.Security.LocalCertificateSelectionCallback userCertificateSelectionCallback)
            : this(commLayer: new TiaraTcpCommunicationLayer(8883, true, serverCert, sslProtocol, 0, userCertificateValidationCallback, userCertificateSelectionCallback), settings: TiaraSettings.Instance)
        { }

        public TiaraServerManager(X509Certificate serverCert, TiaraSslProtocols sslProtocol, int connectTimeout, System.Net.Security.RemoteCertificateValidationCallback userCertificateValidationCallback, System.Net.Security.LocalCertificateSelectionCallback userCertificateSelectionCallback)
            : this(commLayer: new TiaraTcpCommunicationLayer(8883, true, serverCert, sslProtocol, connectTimeout, userCertificateValidationCallback, userCertificateSelectionCallback), settings: TiaraSettings.Instance)
        { }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TiaraServerManager"/> class.
        /// </summary>
        /// <param name="commLayer">The communication layer.</param>
        /// <param name="settings">The settings.</param>
        private TiaraServerManager(ITiaraCommunicationLayer commLayer, TiaraSettings settings)
            : this(commLayer, settings, new TiaraUacManager())
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TiaraServerManager"/> class.
        /// </summary>
        /// <param name="commLayer">The communication layer.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="tiaraUacManager">The access control manager.</param>
        [System.Diagnostics.DebuggerStepThrough]
        private TiaraServerManager(ITiaraCommunicationLayer commLayer, TiaraSettings settings, TiaraUacManager tiaraUacManager)
        {
            // The zip stream is set up for gzip and is disposed with the manager.
            zipStream = new Zipstream(KeyHelper.GetZIPKey())
            {
                StreamFormat = ZipstreamStreamFormats.sfGzip
            };
            // Each pattern needs its prefix followed by at least one word character, and case is
            // ignored. For example, "/clients/responses/T1" matches the first pattern.
            responsesRegex = new Regex(Topics.ResponsesRegx, RegexOptions.IgnoreCase);
            liveTrafficRegex = new Regex(Topics.LiveTrafficsRegx, RegexOptions.IgnoreCase);
            remoteAuthRequestsRegex = new Regex(Topics.RemoteAuthenticationRequestsRegx, RegexOptions.IgnoreCase);
            // The broker handlers are attached right after the broker is built. The ack subject is
            // created afterwards, and Dispose completes it, which ends every running upload
            // worker.
            tiaraBroker = new TiaraBroker(commLayer, settings, tiaraUacManager);
            tiaraBroker.TiaraMsgReceived += TiaraBrokerOnTiaraMsgPublishReceived;
            tiaraBroker.TiaraConnected += TiaraBrokerOnConnected;
            tiaraBroker.TiaraDisconnected += TiaraBrokerOnDisconnected;
            chunkedDataAckPublisher = new Subject<ChunkDataAckContainer>();
            this.settings = settings;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Bootstrapper must be called to set necessary resource handling routines.
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        public static void Bootstrapper()
        {
            // This must run before any type from an embedded library is loaded. Otherwise the
            // runtime fails to find those assemblies.
            AppDomain.CurrentDomain.AssemblyResolve += ResolveServerAssemblies;
        }

        /// <summary>
        /// Starts the server.
        /// </summary>
        public void Start()
        {
            try
            {
                tiaraBroker.Start();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, "Error starting server, Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Stops the server.
        /// </summary>
        public void Stop()
        {
            try
            {
                tiaraBroker.Stop();
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, "Failed to cleanly stop server, Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Gets all devices which connected or are connected to the server.
        /// </summary>
        /// <returns>Task containing list of all connected devices info</returns>
        public Task<List<DeviceStatusModel>> GetStatusAsyncTask()
        {
            var terminalsInfo = new List<DeviceStatusModel>();
            // This lists every client the broker still knows about, including disconnected ones,
            // each with its current connection flag.
            foreach (var item in tiaraBroker.GetClients())
            {
                terminalsInfo.Add(new DeviceStatusModel(item.ClientId, item.IsConnected));
            }
            return Task.FromResult(terminalsInfo);
        }

        /// <summary>
        /// Requests server to close and delete resources allocated for provided device.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task CloseTerminalAsyncTask(string terminalName)
        {
            return Task.Run(() =>
            {
                // An empty terminal name is ignored.
                if (!string.IsNullOrEmpty(terminalName))
                {
                    tiaraBroker.CloseClientByForce(terminalName);
                }
            });
        }

        /// <summary>
        /// Demands device to send live traffic log.
        /// Please note that this command turns device into logger mode and prevent it from normal operations. To exit from logger mode stopLiveTrafficLog shall be sent to the same device.
        /// In the case of Tiara-Sound device, live traffic log may be requested from one client only! 
        /// So you are advised to stop logger on previous device before starting to get log from another device.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task GetLiveTrafficLogAsyncTask(string terminalName)
        {
            return SendCommand(RequestCodes.GetRealTimeTrafficLog, terminalName);
        }

        /// <summary>
        /// Requests to stop of live traffic log.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task StopLiveTrafficLogAsyncTask(string terminalName)
        {
            return SendCommand(RequestCodes.StopRealTimeTrafficLog, terminalName);
        }

        /// <summary>
        /// Requests device information from device.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task GetDeviceInfoAsyncTask(string terminalName)
        {
            return SendCommand(RequestCodes.GetDeviceInfo, terminalName);
        }

        /// <summary>
        /// Requests device time to get set.
        /// </summary>
        /// <param name="time">The time.</param>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task SetTimeAsyncTask(TimeModel time, string terminalName)
        {
            return SendCommand(RequestCodes.SetTime, terminalName, time);
        }

        /// <summary>
        /// Requests device date to get set.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task SetDateAsyncTask(DateModel date, string terminalName)
        {
            return SendCommand(RequestCodes.SetDate, terminalName, date);
        }

        /// <summary>
        /// Sets the date time asynchronous task.
        /// </summary>
        /// <param name="date">The date.</param>
        /// <param name="time">The time.</param>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task SetDateTimeAsyncTask(DateModel date, TimeModel time, string terminalName)
        {
            // The date request is issued first. The time request is issued only after the date
            // task has finished.
            return SetDateAsyncTask(date, terminalName).ContinueWith(task =>
            {
                return SetTimeAsyncTask(time, terminalName);
            }).Unwrap();
        }

        /// <summary>
        /// Requests device date and time to get set in one request.
        /// </summary>
        /// <param name="date">The date and time, in epoch milliseconds.</param>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task SetDateTimeAsyncTask(DateModel date, string terminalName)
        {
            return SendCommand(RequestCodes.SetDateTime, terminalName, date);
        }

        /// <summary>
        /// Requests device clock type to get set.
        /// </summary>
        /// <param name="clock">The clock.</param>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task SetClockTypeAsyncTask(ClockTypeModel clock, string terminalName)
        {
            return SendCommand(RequestCodes.SetClockType, terminalName, clock);
        }

        /// <summary>
        /// Requests device date type to get set
        /// </summary>
        /// <param name="date">date type message</param>
        /// <param name="terminalName">Device name</param>
        /// <returns>rtask</returns>
        public Task SetDateTypeAsyncTask(DateTypeModel date, string terminalName)
        {
            return SendCommand(RequestCodes.SetDateType, terminalName, date);
        }
        /// <summary>
        /// Requests device time zone to get set.
        /// </summary>
        /// <param name="timeZoneInfo">The time zone information.</param>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task SetTimeZoneAsyncTask(TimeZoneInfo timeZoneInfo, string terminalName)
        {
            var tzdbId = string.Empty;
            // A TimeZoneInfo with the exact id "UTC" is sent as "Etc/UTC". Every other id is
            // looked up in the NodaTime Windows mapping, and the first TZDB id of the first
            // matching entry is used.
            if (timeZoneInfo.Id.Equals("UTC", StringComparison.Ordinal))
            {
                tzdbId = "Etc/UTC";
            }
            else
            {
                foreach (var item in TzdbDateTimeZoneSource.Default.WindowsMapping.MapZones)
                {
                    // Entries with no TZDB ids are skipped. If no entry matches, the model is
                    // built with the initial value of tzdbId.
                    if (item.WindowsId.Equals(timeZoneInfo.Id) && item.TzdbIds.Count >= 1)
                    {
                        tzdbId = item.TzdbIds[0];
                        break;
                    }
                }
            }
            // The device gets the TZDB id, not the Windows id.
            return SendCommand(RequestCodes.SetTimeZone, terminalName, new DeviceTimeZoneModel(tzdbId));
        }
        /// <summary>
        /// Gets the user ids existing on a device.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task GetUserListAsyncTask(string terminalName)
        {
            return SendCommand(RequestCodes.GetUserIds, terminalName);
        }

        /// <summary>
        /// Requests data about a specific user id.
        /// </summary>
        /// <param name="userId">The user id.</param>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task GetUserInfoAsyncTask(UserIdModel userId, string terminalName)
        {
            return SendCommand(RequestCodes.GetUserInformation, terminalName, userId);
        }

        /// <summary>
        /// Requests to delete all users on device.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task DeleteAllUsersAsyncTask(string terminalName)
        {
            return SendCommand(RequestCodes.DeleteAllUsers, terminalName);
        }

        /// <summary>
        /// Requesto to add a user with provided info.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <param name="userInfo">The user information.</param>
        /// <returns>Task</returns>
        public Task AddUserAsyncTask(string terminalName, UserInfoModel userInfo)
        {
            return SendCommand(RequestCodes.AddUser, terminalName, userInfo);
        }

        /// <summary>
        /// Requests traffic logs from a device.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <param name="request">The request.</param>
        /// <returns>Task</returns>
        public Task GetTrafficLogAsyncTask(string terminalName, LogRequestModel request)
        {
            return SendCommand(RequestCodes.GetTrafficLog, terminalName, request);
        }

        /// <summary>
        /// Requests device remained traffic log.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <param name="request">The request.</param>
        /// <returns>Task</returns>
        public Task GetRemainedTrafficLogAsyncTask(string terminalName, LogRequestModel request)
        {
            return SendCommand(RequestCodes.GetRemainedTrafficLog, terminalName, request);
        }

        /// <summary>
        /// Requests a traffic log marked as synced.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <param name="logId">The log identifier.</param>
        /// <returns>Task</returns>
        public Task MarkTrafficLogSyncedAsyncTask(string terminalName, IdModel logId)
        {
            return SendCommand(RequestCodes.MarkTrafficLogSynced, terminalName, logId);
        }

        /// <summary>
        /// Requests a number of traffic logs to be marked synced.
        /// </summary>
        /// <param name="terminalName">The terminal name.</param>
        /// <param name="model">The model.</param>
        /// <returns>Task</returns>
        public Task BatchMarkTrafficLogSyncedTask(string terminalName, TrafficLogSyncMarkModel model)
        {
            return SendCommand(RequestCodes.MassMarkTrafficLogSynced, terminalName, model);
        }

        /// <summary>
        /// Requests fail logs from a device.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <param name="request">The request.</param>
        /// <returns>Task</returns>
        public Task GetFailLogAsyncTask(string terminalName, LogRequestModel request)
        {
            return SendCommand(RequestCodes.GetFailedLog, terminalName, request);
        }

        /// <summary>
        /// Requests device remained fail log.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <param name="request">The request.</param>
        /// <returns>Task</returns>
        public Task GetRemainedFailLogAsyncTask(string terminalName, LogRequestModel request)
        {
            return SendCommand(RequestCodes.GetRemainedFailedLog, terminalName, request);
        }

        /// <summary>
        /// Requests a fail log marked as synced.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <param name="logId">The log identifier.</param>
        /// <returns>Task</returns>
        public Task MarkFailLogSyncedAsyncTask(string terminalName, IdModel logId)
        {
            return SendCommand(RequestCodes.MarkFailedLogSynced, terminalName, logId);
        }

        /// <summary>
        /// Requests a number of fail logs to be marked as synced.
        /// </summary>
        /// <param name="terminalName">The terminal name.</param>
        /// <param name="model">The model.</param>
        /// <returns>Task</returns>
        public Task BatchMarkFailLogSyncedTask(string terminalName, TrafficLogSyncMarkModel model)
        {
            return SendCommand(RequestCodes.MassMarkFailedLogSynced, terminalName, model);
        }

        /// <summary>
        /// Requests device log from a device.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <param name="request">The request.</param>
        /// <returns>Task</returns>
        public Task GetDeviceLogAsyncTask(string terminalName, DeviceLogRequestModel request)
        {
            return SendCommand(RequestCodes.GetDeviceLog, terminalName, request);
        }

        /// <summary>
        /// Requests delete device log.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task DeleteDeviceLogAsyncTask(string terminalName)
        {
            return SendCommand(RequestCodes.DeleteDeviceLog, terminalName);
        }

        /// <summary>
        /// Requests device information from device.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task GetVersionInfoAsyncTask(string terminalName)
        {
            return SendCommand(RequestCodes.GetVersionInfo, terminalName);
        }

        /// <summary>
        /// Requests device serial from device.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task GetDeviceSerialAsyncTask(string terminalName)
        {
            return SendCommand(RequestCodes.GetSerial, terminalName);
        }

        /// <summary>
        /// Requests device serial to be set.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <param name="serial">The serial.</param>
        /// <returns>Task</returns>
        public Task SetDeviceSerialAsyncTask(string terminalName, DeviceSerialModel serial)
        {
            return SendCommand(RequestCodes.SetSerial, terminalName, serial);
        }

        /// <summary>
        /// Requests device message to set.
        /// </summary>
        /// <param name="terminalName">The terminal name.</param>
        /// <param name="message">The message to be set for device</param>
        /// <returns></returns>
        public Task SetMessageAsyncTask(string terminalName, MessageDataModel message)
        {
            return SendCommand(RequestCodes.SetMessage, terminalName, message);
        }

        /// <summary>
        /// Requests device date time info.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task GetDateTimeInfoAsyncTask(string terminalName)
        {
            return SendCommand(RequestCodes.GetDateTimeInfo, terminalName);
        }

        /// <summary>
        /// Requests device storage info.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <returns>Task</returns>
        public Task GetStorageInfoAsyncTask(string terminalName)
        {
            return SendCommand(RequestCodes.GetStorageInfo, terminalName);
        }

        /// <summary>
        /// Requests a user to be deleted.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <param name="userId">The user identifier.</param>
        /// <returns>Task</returns>
        public Task DeleteUserByIdAsyncTask(string terminalName, UserIdModel userId)
        {
            return SendCommand(RequestCodes.DeleteUser, terminalName, userId);
        }

        /// <summary>
        /// Requests a new user to be inserted to device associating specified user id with provided user information,
        /// also this method can be used to update an existing user.
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <param name="userInfo">The user information.</param>
        /// <returns>Task</returns>
        public Task UpdateUserAsyncTask(string terminalName, UserInfoModel userInfo)
        {
            return SendCommand(RequestCodes.UpdateUser, terminalName, userInfo);
        }

        public Task GetMassUserInfoTask(string terminalName, MassUserIdModel massUserId)
        {
            return SendCommand(RequestCodes.GetMassUserInformation, terminalName, massUserId);
        }

        public Task GetMassUserInfoSummaryTask(string terminalName, MassUserIdModel massUserId)
        {
            return SendCommand(RequestCodes.GetMassUserInformationSummary, terminalName, massUserId);
        }

        public Task MassUserInsertTask(string terminalName, MassUserInfoModel massUserInfo)
        {
            return SendCommand(RequestCodes.AddMassUserInformation, terminalName, massUserInfo);
        }

        public Task MassUserRemoveTask(string terminalName, MassUserRemoveModel massUserRemove)
        {
            return SendCommand(RequestCodes.DeleteMassUserInformation, terminalName, massUserRemove);
        }

        public Task<UpdateWorker> UpdateSoftwareAsyncTask(string terminalName, string filename, ProgressInfoEventHandler handler)
        {
            return Task.Run(() =>
            {
                // The worker is built and started on a pool thread and then handed back. The
                // caller can watch its state, or stop it, through the returned object.
                var updateWorker = new UpdateWorker(this, terminalName, filename, handler, updateType: (int)UpdateTypes.Software);
                updateWorker.Start();
                return updateWorker;
            });
        }

        public Task<UpdateWorker> UpdateKernelAsyncTask(string terminalName, string filename, ProgressInfoEventHandler handler)
        {
            return Task.Run(() =>
            {
                var updateWorker = new UpdateWorker(this, terminalName, filename, handler, updateType: (int)UpdateTypes.Kernel);
                updateWorker.Start();
                return updateWorker;
            });
        }

        public Task RemoteAuthUserInformationAsyncTask(string terminalName, RemoteAuthUserInfoModel userInfo, bool result)
        {
            return Publish(RemoteAuthenticationCodes.UserInformation, terminalName, userInfo, result);
        }

        public Task RemoteAuthUserIdVerifyResultAsyncTask(string terminalName, RemoteAuthResponseContainer response)
        {
            if (response != null)
            {
                // The verification device is written onto the caller's response object before it
                // is published, so any Device value the caller set is replaced.
                response.Device = (int)VerificationDevices.Id;
                return Publish(RemoteAuthenticationCodes.VerifyUserId, terminalName, response, response.Verified);
            }
            // A null response publishes nothing and returns a completed task.
            return Task.FromResult(false);
        }

        public Task RemoteAuthPasswordVerifyAsyncTask(string terminalName, RemoteAuthResponseContainer response)
        {
            if (response != null)
            {
                response.Device = (int)VerificationDevices.Password;
                return Publish(RemoteAuthenticationCodes.VerifyPassword, terminalName, response, response.Verified);
            }
            return Task.FromResult(false);
        }

        public Task RemoteAuthCardVerifyAsyncTask(string terminalName, RemoteAuthResponseContainer response)
        {
            if (response != null)
            {
                response.Device = (int)VerificationDevices.External;
                return Publish(RemoteAuthenticationCodes.VerifyCard, terminalName, response, response.Verified);
            }
            return Task.FromResult(false);
        }

        public Task RemoteAuthFingerprintVerifyAsyncTask(string terminalName, RemoteAuthResponseContainer response)
        {
            if (response != null)
            {
                response.Device = (int)VerificationDevices.Fingerprint;
                return Publish(RemoteAuthenticationCodes.VerifyFingerprint, terminalName, response, response.Verified);
            }
            return Task.FromResult(false);
        }

        public Task RemoteAuthFaceVerifyAsyncTask(string terminalName, RemoteAuthResponseContainer response)
        {
            if (response != null)
            {
                response.Device = (int)VerificationDevices.Face;
                return Publish(RemoteAuthenticationCodes.VerifyFace, terminalName, response, response.Verified);
            }
            return Task.FromResult(false);
        }

        public Task RemoteAuthAdminExistenceAsyncTask(string terminalName, bool exist)
        {
            // The admin existence reply carries only the flag, with an empty payload.
            return Publish(RemoteAuthenticationCodes.AdminExist, terminalName, null, exist);
        }

        public Task RemoteFingerprintRequestAsyncTask(string terminalName, int requestCode)
        {
            // Fingerprint hardware requests are tagged with the Fingerprint device. Card requests
            // below use External.
            var request = new RemoteHardwareRequest(requestCode, (int)VerificationDevices.Fingerprint);
            return SendCommand(RequestCodes.RemoteHardwareAccess, terminalName, request);
        }

        public Task RemoteCardRequestAsyncTask(string terminalName, int requestCode)
        {
            var request = new RemoteHardwareRequest(requestCode, (int)VerificationDevices.External);
            return SendCommand(RequestCodes.RemoteHardwareAccess, terminalName, request);
        }

        /// <summary>
        /// Request all settings of pTiara from a device
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <returns>The async task</returns>
        public Task GetTiaraSettingsAsyncTask(string terminalName)
        {
            return SendCommand(RequestCodes.GetAllSettings, terminalName);
        }

        /// <summary>
        /// Set settings of pTiara to a device
        /// </summary>
        /// <param name="terminalName">Device name</param>
        /// <param name="settings">Tiara settings</param>
        /// <returns>The async task</returns>
        public Task SetTiaraSettingsAsyncTask(string terminalName, TiaraSettingsModel settings)
        {
            return SendCommand(RequestCodes.SetAllSettings, terminalName, settings);
        }

        /// <summary>
        /// Request to reboot device
        /// </summary>
        /// <param name="terminalName">The device name</param>
        public Task RebootTiaraAsyncTask(string terminalName)
        {
            return SendCommand(RequestCodes.Reboot, terminalName);
        }

        /// <summary>
        /// Remotely face enroll
        /// </summary>
        /// <param name="terminalName">The device name</param>
        /// <param name="faceEnrollModel">The face enrollment request</param>
        public Task RemoteFaceEnrollAsyncTask(string terminalName, FaceEnrollModel faceEnrollModel)
        {
            return SendCommand(RequestCodes.RemoteFaceEnroll, terminalName, faceEnrollModel);
        }

        #endregion

        #region Implementation of IDisposable

        /// <summary>
        /// Called when [dispose].
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The broker handlers are removed before stopping, so no device events are raised
                // during shutdown.
                tiaraBroker.TiaraMsgReceived -= TiaraBrokerOnTiaraMsgPublishReceived;
                tiaraBroker.TiaraDisconnected -= TiaraBrokerOnDisconnected;
                tiaraBroker.TiaraConnected -= TiaraBrokerOnConnected;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(TraceLevel.Error, "Exception during unregister event listener, {0}", ex.Message);
            }
            Stop();
            zipStream.Dispose();
            // Completing the subject calls OnCompleted on every upload worker, and each worker
            // then disposes itself.
            chunkedDataAckPublisher.OnCompleted();
        }

        #endregion

        #region Implementation of static methods

        /// <summary>
        /// Deserializes the specified json into an object.
        /// </summary>
        /// <typeparam name="T"><see cref="T"/></typeparam>
        /// <param name="json">The json serialized string.</param>
        /// <returns><see cref="T"/></returns>
        private static T Deserialize<T>(string json)
        {
            var instance = default(T);
            // An empty payload yields default(T) without trying to parse it.
            if (string.IsNullOrEmpty(json))
            {
                return instance;
            }
            try
            {
                // Null JSON members are skipped, so properties keep their default values. A parse
                // failure is traced and returns default(T), which is null for classes, so callers
                // check for null before raising their events.
                instance = JsonConvert.DeserializeObject<T>(json, new JsonSerializerSettings
                { NullValueHandling = NullValueHandling.Ignore });
            }
            catch (Exception e)
            {
                Trace.WriteLine(TraceLevel.Error, e.Message);
            }
            return instance;
        }

        /// <summary>
        /// Resolving assembly dependencies of ApiServer.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ResolveEventArgs" /> instance containing the event data.</param>
        /// <returns>Assembly</returns>
        private static Assembly ResolveServerAssemblies(object sender, ResolveEventArgs args)
        {
            try
            {

                var assemblyName = new AssemblyName(args.Name).Name + ".dll";
                var resourcePath = "ObdaLor.Api.Libs." + assemblyName;

                using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath))
                {
                    if (stream == null)
                    {
                        // Returning null tells the runtime this handler cannot supply the
                        // assembly, so normal resolution failure goes on.
                        return null;
                    }
                    var resources = new byte[stream.Length];
                    stream.Read(resources, 0, resources.Length);
                    return Assembly.Load(resources);
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine(TraceLevel.Error, "Bootstrap error, Exception: " + e.Message);
                return null;
            }
        }
        #endregion

        #region Implementation of Instance Methods

        /// <summary>
        /// Called when [tiara message publish received].
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="message">The message.</param>
        private void TiaraBrokerOnTiaraMsgPublishReceived(TiaraClient client, ObdaLor.Protocol.Messages.TiaraMsgPublish message)
        {
            Trace.WriteLine(TraceLevel.Info, "New message on channel: {0} From: {1}", message.Topic, client.ClientId, message.DupFlag);
            Parser(client, message);
        }

        /// <summary>
        /// Called when [tiara connected].
        /// </summary>
        /// <param name="client">The client.</param>
        private void TiaraBrokerOnConnected(TiaraClient client)
        {
            // At connect time the version is not known yet, so it is passed as empty. The
            // null-conditional accesses allow a client without an endpoint.
            DeviceConnectionOpenedEvent?.AsyncSafeInvoke(new DeviceInfoModel(ipAddress: client?.RemoteEndPoint?.Address.ToString(), version: string.Empty, terminalName: client?.ClientId, isOnline: true));
        }

        /// <summary>
        /// Called when [tiara disconnected].
        /// </summary>
        /// <param name="client">The client.</param>
        private void TiaraBrokerOnDisconnected(TiaraClient client)
        {
            // The closed event passes only the client id, not the client.
            DeviceConnectionClosedEvent?.AsyncSafeInvoke(client.ClientId);
        }

        /// <summary>
        /// Extracts the response asynchronous task.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>Task of ResponseContainer</returns>
        private Task<ResponseContainer> ExtractResponseAsyncTask(byte[] message)
        {
            // Empty bodies, undecodable text and invalid JSON all produce a completed task holding
            // null, and the parser drops those messages.
            if (message == null || message.Length == 0)
            {
                return Task.FromResult((ResponseContainer)null);
            }
            var data = string.Empty;
            try
            {
                data = Encoding.UTF8.GetString(message);
            }
            catch (Exception e)
            {
                Trace.WriteLine(TraceLevel.Error, e.Message);
            }
            if (string.IsNullOrEmpty(data))
            {
                return Task.FromResult((ResponseContainer)null);
            }
            ResponseContainer result = null;
            try
            {
                result = JsonConvert.DeserializeObject<ResponseContainer>(data);
            }
            catch (Exception e)
            {
                Trace.WriteLine(TraceLevel.Error, e.Message);
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Extracts the request asynchronous task.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>Task of RequestContainer</returns>
        private Task<RequestContainer> ExtractRequestAsyncTask(byte[] message)
        {
            if (message == null || message.Length == 0)
            {
                return Task.FromResult((RequestContainer)null);
            }
            var data = string.Empty;
            try
            {
                data = Encoding.UTF8.GetString(message);
            }
            catch (Exception e)
            {
                Trace.WriteLine(TraceLevel.Error, e.Message);
            }
            if (string.IsNullOrEmpty(data))
            {
                return Task.FromResult((RequestContainer)null);
            }
            RequestContainer result = null;
            try
            {
                result = JsonConvert.DeserializeObject<RequestContainer>(data);
            }
            catch (Exception e)
            {
                Trace.WriteLine(TraceLevel.Error, e.Message);
            }
            return Task.FromResult(result);
        }

        /// <summary>
        /// Parser to process received messages from a client.
        /// </summary>
        /// <param name="client">The client.</param>
        /// <param name="msg">The MSG.</param>
        /// <returns>Task</returns>
        private Task Parser(TiaraClient client, ObdaLor.Protocol.Messages.TiaraMsgPublish msg)
        {
            return Task.Run(async () =>
            {
                // Messages with no client, or with a missing or empty body, are ignored before any
                // topic matching.
                if (client == null || msg?.Message == null || msg.Message.Length == 0)
                {
                    return;
                }
                // The sender is a snapshot of the client state at the moment the message arrived.
                // Handlers get these values even if the client changes later.
                var sender = new DeviceSender(client.ClientId, client.IsConnected, client.ClientGeneration);
                // Topics are checked in order: responses, then live traffic, then authentication
                // requests. Only the first match is handled.
                if (responsesRegex.IsMatch(msg.Topic))
                {
                    // ConfigureAwait(false) keeps the rest of the parsing on the thread pool.
                    // Handlers are invoked from there and not from the broker's receive thread.
                    var response = await ExtractResponseAsyncTask(msg.Message).ConfigureAwait(false);
                    if (response == null)
                    {
                        return;
                    }
                    // The response command byte is cast to RequestCodes. Values with no case here,
                    // and Unknown, raise no event.
                    switch ((RequestCodes)response.Command)
                    {
                        case RequestCodes.GetDeviceInfo:
                            {
                                var dInfo = Deserialize<DeviceInfoModel>(response.Payload);
                                if (dInfo == null)
                                {
                                    break;
                                }
                                // The hardware generation is worked out only once per client, from
                                // the version in its first device info. The sender built earlier
                                // is updated too, so this same event already carries the
                                // generation.
                                if (client.ClientGeneration == ClientHwGenerations.Undefined)
                                {
                                    client.ClientGeneration = ClientGenerationHelper.GetClientHwGeneration(dInfo.Version);
                                    sender.TerminalGeneration = client.ClientGeneration;
                                }
                                DeviceInfoEvent?.AsyncSafeInvoke(sender, new DeviceInfoEventArgs(dInfo));
                                break;
                            }
                        case RequestCodes.GetDateTimeInfo:
                            {
                                var dInfo = Deserialize<DeviceDateTimeInfoModel>(response.Payload);
                                GetDateTimeInfoEvent?.AsyncSafeInvoke(sender, new DeviceDateTimeInfoEventArgs(dInfo));
                                break;
                            }
                        case RequestCodes.GetVersionInfo:
                            {
                                var info = Deserialize<VersionInfoModel>(response.Payload);
                                VersionInfoEvent?.AsyncSafeInvoke(sender, new VersionInfoEventArgs(info, response.Result));
                                break;
                            }
                        case RequestCodes.GetStorageInfo:
                            {
                                var info = Deserialize<DeviceStorageModel>(response.Payload);
                                StorageInfoEvent?.AsyncSafeInvoke(sender, new DeviceStorageInfoEventArgs(info));
                                break;
                            }
                        case RequestCodes.GetSerial:
                            {
                                var info = Deserialize<DeviceSerialModel>(response.Payload);
                                GetSerialEvent?.AsyncSafeInvoke(sender, new DeviceSerialEventArgs(info));
                                break;
                            }
                        case RequestCodes.GetUserIds:
                            {
                                var info = Deserialize<UserListModel>(response.Payload);
                                UserListEvent?.AsyncSafeInvoke(sender, new UserListEventArgs(info, response.Result));
                                break;
                            }
                        case RequestCodes.GetUserInformation:
                            {
                                var info = Deserialize<UserInfoModel>(response.Payload);
                                UserInfoEvent?.AsyncSafeInvoke(sender, new UserInfoEventArgs(info, response.Result));
                                break;
                            }
                        case RequestCodes.GetFailedLog:
                            {
                                var info = Deserialize<TrafficLogModel>(response.Payload);
                                if (info == null)
                                {
                                    break;
                                }
                                FailLogEvent?.AsyncSafeInvoke(sender, new LogRequestEventArgs(info, response.Result));
                                break;
                            }
                        case RequestCodes.GetTrafficLog:
                            {
                                var info = Deserialize<TrafficLogModel>(response.Payload);
                                if (info == null)
                                {
                                    break;
                                }
                                TrafficLogEvent?.AsyncSafeInvoke(sender, new LogRequestEventArgs(info, response.Result));
                                break;
                            }
                        case RequestCodes.GetDeviceLog:
                            {
                                var info = Deserialize<DeviceLogModel>(response.Payload);
                                if (info == null)
                                {
                                    break;
                                }
                                DeviceLogEvent?.AsyncSafeInvoke(sender, new DeviceLogEventArgs(info, response.Result));
                                break;
                            }
                        case RequestCodes.DeleteDeviceLog:
                            {
                                DeviceLogDeleteEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.GetRemainedTrafficLog:
                            {
                                var info = Deserialize<TrafficLogModel>(response.Payload);
                                if (info == null)
                                {
                                    break;
                                }
                                RemainedTrafficLogEvent?.AsyncSafeInvoke(sender, new LogRequestEventArgs(info, response.Result));
                                break;
                            }
                        case RequestCodes.MarkTrafficLogSynced:
                            {
                                MarkTrafficLogSyncedEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.MassMarkTrafficLogSynced:
                            {
                                BatchMarkTrafficLogSyncedEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.SetTime:
                            {
                                SetTimeEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.SetDate:
                            {
                                SetDateEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.SetDateTime:
                            {
                                SetDateTimeEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.SetDateType:
                            {
                                SetDateTypeEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.SetClockType:
                            {
                                SetClockTypeEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.SetSerial:
                            {
                                SetSerialEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.SetTimeZone:
                            {
                                SetTimeZoneEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.DeleteAllUsers:
                            {
                                DeleteAllUsersEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.DeleteUser:
                            {
                                // The user id is taken from the response payload, not from the
                                // request that was sent. It is null when the payload is missing.
                                var info = Deserialize<UserIdModel>(response.Payload);
                                DeleteUserEvent?.AsyncSafeInvoke(sender, new UserActionEventArgs(info, response.Result, sender.TerminalName));
                                break;
                            }
                        case RequestCodes.UpdateUser:
                            {
                                var info = Deserialize<UserIdModel>(response.Payload);
                                UpdateUserEvent?.AsyncSafeInvoke(sender, new UserActionEventArgs(info, response.Result, sender.TerminalName));
                                break;
                            }
                        case RequestCodes.AddUser:
                            {
                                var info = Deserialize<UserIdModel>(response.Payload);
                                AddUserEvent?.AsyncSafeInvoke(sender, new UserActionEventArgs(info, response.Result, sender.TerminalName));
                                break;
                            }
                        case RequestCodes.SetMessage:
                            {
                                SetMessageEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.GetRemainedFailedLog:
                            {
                                var info = Deserialize<TrafficLogModel>(response.Payload);
                                if (info == null)
                                {
                                    break;
                                }
                                RemainedFailLogEvent?.AsyncSafeInvoke(sender, new LogRequestEventArgs(info, response.Result));
                                break;
                            }
                        case RequestCodes.MarkFailedLogSynced:
                            {
                                MarkFailLogSyncedEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.MassMarkFailedLogSynced:
                            {
                                BatchMarkFailLogSyncedEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.AddMassUserInformation:
                            {
                                MassUserInsertEvent?.AsyncSafeInvoke(sender, new MassUserActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.GetMassUserInformation:
                            {
                                var info = Deserialize<MassUserInfoModel>(response.Payload);
                                MassUserInfoEvent?.AsyncSafeInvoke(sender, new MassUserInfoEventArgs(info, response.Result));
                                break;
                            }
                        case RequestCodes.DeleteMassUserInformation:
                            {
                                MassUserRemoveEvent?.AsyncSafeInvoke(sender, new MassUserActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        // Hardware responses are sent to an event based on the device that
                        // answered.
                        case RequestCodes.RemoteHardwareAccess:
                            {
                                var request = Deserialize<RemoteHardwareResponse>(response.Payload);
                                if (request != null)
                                {
                                    switch ((VerificationDevices)request.Device)
                                    {
                                        // Contactless, Mifare and External card devices all raise
                                        // the single card event. Device values other than these
                                        // and Fingerprint raise nothing.
                                        case VerificationDevices.ContactLessCard:
                                        case VerificationDevices.MifareCard:
                                        case VerificationDevices.External:
                                            RemoteHardwareCardEvent?.AsyncSafeInvoke(sender, new RemoteHardwareCardEventArgs(request.Result, request.RequestCode, request.Card));
                                            break;
                                        case VerificationDevices.Fingerprint:
                                            RemoteHardwareFingerprintEvent?.AsyncSafeInvoke(sender, new RemoteHardwareFingerprintEventArgs(request.Result, request.RequestCode, request.Fingerprint));
                                            break;
                                    }
                                }
                                break;
                            }
                        // Face enroll results come back with the user id the device reports. That
                        // id may be null when the payload is empty or invalid.
                        case RequestCodes.RemoteFaceEnroll:
                            {
                                var info = Deserialize<UserIdModel>(response.Payload);
                                RemoteFaceEnrollEvent?.AsyncSafeInvoke(sender, new UserActionEventArgs(info, response.Result, sender.TerminalName));
                                break;
                            }
                        case RequestCodes.GetAllSettings:
                            {
                                var info = Deserialize<TiaraSettingsModel>(response.Payload);
                                TiaraSettingsEvent?.AsyncSafeInvoke(sender, new TiaraSettingsEventArgs(info, response.Result));
                                break;
                            }
                        case RequestCodes.SetAllSettings:
                            {
                                SetTiaraSettingsEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.Reboot:
                            {
                                RebootEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.GetMassUserInformationSummary:
                            {
                                var info = Deserialize<MassUserInfoSummaryModel>(response.Payload);
                                MassUserInfoSummaryEvent?.AsyncSafeInvoke(sender, new MassUserInfoSummaryEventArgs(info, response.Result));
                                break;
                            }
                        case RequestCodes.UpdateResult:
                            {
                                UpdateResultEvent?.AsyncSafeInvoke(sender, new SetActionEventArgs(sender.TerminalName, response.Result));
                                break;
                            }
                        case RequestCodes.UpdateChunkAck:
                            {
                                // Chunk acks do not go to a public event. They go to the shared
                                // subject, where the upload workers pick them up.
                                var ack = Deserialize<ChunkedDataAck>(response.Payload);
                                if (ack == null)
                                {
                                    break;
                                }
                                // Exceptions thrown by subscribers during OnNext come back here.
                                // They are traced so that one failing worker does not end the
                                // parser task.
                                try
                                {
                                    chunkedDataAckPublisher.OnNext(new ChunkDataAckContainer(ack, sender.TerminalName));
                                }
                                catch (Exception e)
                                {
                                    Trace.WriteLine(TraceLevel.Error, "Unable to deliver update chunk ack to sender, Exception: " + e.Message);
                                }
                                break;
                            }
                        case RequestCodes.Unknown:
                            Trace.WriteLine(TraceLevel.Info, "Unknown Command!");
                            break;
                    }
                    return;
                }
                if (liveTrafficRegex.IsMatch(msg.Topic))
                {
                    var response = await ExtractResponseAsyncTask(msg.Message).ConfigureAwait(false);
                    if (response == null)
                    {
                        return;
                    }
                    // The live topic only accepts real-time traffic log payloads. Other commands
                    // on it are dropped without a trace.
                    if (response.Command == (byte)RequestCodes.GetRealTimeTrafficLog)
                    {
                        var info = Deserialize<LiveTrafficModel>(response.Payload);
                        if (info == null)
                        {
                            return;
                        }
                        LiveTrafficLogEvent?.AsyncSafeInvoke(sender, new LiveTrafficEventArgs(info));
                    }
                    return;
                }
                if (remoteAuthRequestsRegex.IsMatch(msg.Topic))
                {
                    var request = await ExtractRequestAsyncTask(msg.Message).ConfigureAwait(false);
                    if (request == null)
                    {
                        return;
                    }
                    switch ((RemoteAuthenticationCodes)request.Command)
                    {
                        case RemoteAuthenticationCodes.UserInformation:
                            {
                                var info = Deserialize<UserIdModel>(request.Payload);
                                // User info requests with a missing payload, or with a user id of
                                // zero or less, raise no event.
                                if (info == null || info.UserId <= 0)
                                {
                                    break;
                                }
                                RemoteAuthUserInfoRequestEvent?.AsyncSafeInvoke(sender, new UserActionEventArgs(info, sender.TerminalName));
                                break;
                            }
                        case RemoteAuthenticationCodes.VerifyUserId:
                            {
                                var info = Deserialize<RemoteAuthRequestContainer>(request.Payload);
                                if (info == null)
                                {
                                    break;
                                }
                                RemoteAuthUserIdVerifyEvent?.AsyncSafeInvoke(sender, new RemoteAuthRequestEventArgs(sender.TerminalName, info));
                                break;
                            }
                        case RemoteAuthenticationCodes.VerifyPassword:
                            {
                                var info = Deserialize<RemoteAuthRequestContainer>(request.Payload);
                                if (info == null)
                                {
                                    break;
                                }
                                RemoteAuthPasswordVerifyEvent?.AsyncSafeInvoke(sender, new RemoteAuthRequestEventArgs(sender.TerminalName, info));
                                break;
                            }
                        case RemoteAuthenticationCodes.VerifyCard:
                            {
                                var info = Deserialize<RemoteAuthRequestContainer>(request.Payload);
                                if (info == null)
                                {
                                    break;
                                }
                                RemoteAuthCardVerifyEvent?.AsyncSafeInvoke(sender, new RemoteAuthRequestEventArgs(sender.TerminalName, info));
                                break;
                            }
                        case RemoteAuthenticationCodes.VerifyFingerprint:
                            {
                                var info = Deserialize<RemoteAuthRequestContainer>(request.Payload);
                                if (info == null)
                                {
                                    break;
                                }
                                RemoteAuthFingerprintVerifyEvent?.AsyncSafeInvoke(sender, new RemoteAuthRequestEventArgs(sender.TerminalName, info));
                                break;
                            }
                        case RemoteAuthenticationCodes.VerifyFace:
                            {
                                var info = Deserialize<RemoteAuthRequestContainer>(request.Payload);
                                if (info == null)
                                {
                                    break;
                                }
                                RemoteAuthFaceVerifyEvent?.AsyncSafeInvoke(sender, new RemoteAuthRequestEventArgs(sender.TerminalName, info));
                                break;
                            }
                        case RemoteAuthenticationCodes.AdminExist:
                            {
                                RemoteAuthAdminExistRequestEvent?.AsyncSafeInvoke(sender);
                                break;
                            }
                        default:
                            Trace.WriteLine(TraceLevel.Info, "Unknown remote authentication command!");
                            break;
                    }
                    return;
                }
                Trace.WriteLine(TraceLevel.Info, "Unknown Topic!");
            });
        }


        /// <summary>
        /// Sends the command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="terminalName">Device name</param>
        /// <param name="data">The data.</param>
        /// <returns>Task</returns>
        private Task SendCommand(RequestCodes command, string terminalName, object data = null)
        {
            return Task.Run(() =>
            {
                // An empty terminal name makes the command a no-op, and the returned task
                // completes with nothing sent.
                if (string.IsNullOrEmpty(terminalName))
                {
                    return;
                }
                try
                {
                    // Commands for a device are published on its own requests topic, which is
                    // keyed by the terminal name.
                    var topic = string.Format(Topics.Requests, terminalName);
                    var payload = string.Empty;
                    if (data != null)
                    {
                        try
                        {
                            payload = JsonConvert.SerializeObject(data);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine(TraceLevel.Error, e.Message);
                        }
                    }
                    // The payload is serialized on its own and placed as a JSON string inside the
                    // request container, so the data ends up JSON-encoded twice. A null data value
                    // sends an empty payload.
                    var requestContent = new RequestContainer((byte)command, payload);
                    var json = string.Empty;
                    try
                    {
                        json = JsonConvert.SerializeObject(requestContent);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(TraceLevel.Error, e.Message);
                        Trace.WriteLine(TraceLevel.Error, "Unable To Format Command, Command Ignored.");
                    }
                    // If the container could not be serialized, nothing is published. The only
                    // sign of this is the trace.
                    if (string.IsNullOrEmpty(json))
                    {
                        return;
                    }
                    byte[] buffer = null;
                    try
                    {
                        buffer = Encoding.UTF8.GetBytes(json);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(TraceLevel.Error, e.Message);
                        Trace.WriteLine(TraceLevel.Error, "Unable To Compress Data, Aborted!");
                    }
                    if (buffer == null || buffer.Length == 0)
                    {
                        return;
                    }
                    tiaraBroker.PublishRequest(topic, buffer, 0, false);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(TraceLevel.Error, e.Message);
                }
            });
        }

        private Task Publish(RemoteAuthenticationCodes code, string terminalName, object data, bool result)
        {
            return Task.Run(() =>
            {
                if (string.IsNullOrEmpty(terminalName))
                {
                    return;
                }
                try
                {
                    // Replies to remote authentication requests use a separate responses topic
                    // under authentication for the terminal.
                    var topic = string.Format(Topics.RemoteAuthenticationResponses, terminalName);
                    var payload = string.Empty;
                    if (data != null)
                    {
                        try
                        {
                            payload = JsonConvert.SerializeObject(data);
                        }
                        catch (Exception e)
                        {
                            Trace.WriteLine(TraceLevel.Error, "Failed to serialize data into json string, Exception: " + e.Message);
                        }
                    }
                    // The result flag travels in the container next to the payload. For the verify
                    // calls it is the response's Verified value.
                    var responseContent = new ResponseContainer((byte)code, result, payload);
                    var json = string.Empty;
                    try
                    {
                        json = JsonConvert.SerializeObject(responseContent);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(TraceLevel.Error, e.Message);
                    }
                    if (string.IsNullOrEmpty(json))
                    {
                        return;
                    }
                    byte[] buffer = null;
                    try
                    {
                        buffer = Encoding.UTF8.GetBytes(json);
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(TraceLevel.Error, e.Message);
                    }
                    if (buffer == null || buffer.Length == 0)
                    {
                        return;
                    }
                    tiaraBroker.PublishRequest(topic, buffer, 0, false);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(TraceLevel.Error, e.Message);
                }
            });
        }
        #endregion

        /// <summary>
        /// Worker class designed to update firmware/software
        /// </summary>
        public class UpdateWorker : IDisposable, IObserver<ChunkDataAckContainer>
        {
            /// <summary>
            /// Chunks are 1 MiB, which is 1,048,576 bytes.
            /// </summary>
            private static readonly int ChunkSize = 1024 * 1024;

            private readonly TiaraServerManager serverManager;
            private IDisposable chunkedAckObservableDisposable;
            private readonly Thread thread;
            private readonly string terminalName;
            private readonly string filename;
            private readonly int updateType;
            private FileStream fileStream;
            private ChunkedDataAck chunkedDataAck;
            private bool isRunning;
            private bool isFailed;
            private bool isStarted;
            private int lastPart;
            private readonly object mutex = new object();

            /// <summary>
            /// Occurs when update progress completion state changes.
            /// </summary>
            public event ProgressInfoEventHandler FileUploadProgressInfoEvent;

            /// <summary>
            /// Initializes a new instance of the <see cref="UpdateWorker"/> class.
            /// </summary>
            /// <param name="serverManager">The server manager.</param>
            /// <param name="terminalName">Device name</param>
            /// <param name="filename">The filename.</param>
            /// <param name="progressHandler">The progress handler.</param>
            /// <param name="updateType">Type of the update.</param>
            public UpdateWorker(TiaraServerManager serverManager, string terminalName, string filename, ProgressInfoEventHandler progressHandler, int updateType)
            {
                try
                {
                    Monitor.Enter(mutex);
                    this.serverManager = serverManager;
                    // The thread is created here but starts only in Start. Run does all the file
                    // and network work on that dedicated thread.
                    thread = new Thread(Run);
                    this.terminalName = terminalName;
                    this.filename = filename;
                    this.updateType = updateType;
                    isRunning = false;
                    isStarted = false;
                    isFailed = false;
                    lastPart = 0;
                    if (progressHandler != null)
                    {
                        FileUploadProgressInfoEvent += progressHandler;
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(TraceLevel.Error, "Error starting update thread, Exception: " + e.Message);
                }
                finally
                {
                    Monitor.Exit(mutex);
                }
            }

            /// <summary>
            /// Starts the worker.
            /// </summary>
            public void Start()
            {
                try
                {
                    Monitor.Enter(mutex);
                    // Start works only once. isStarted is set before the input checks, so a worker
                    // that failed on empty arguments cannot be started again.
                    if (isRunning || isFailed || isStarted)
                    {
                        return;
                    }
                    isStarted = true;
                    // An empty filename or terminal name marks the worker failed without starting
                    // its thread. In that case no UpdateResultEvent is raised.
                    if (string.IsNullOrEmpty(filename) || string.IsNullOrEmpty(terminalName))
                    {
                        isFailed = true;
                        isRunning = false;
                        return;
                    }
                    try
                    {
                        thread.Start();
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(TraceLevel.Error, "Error starting update thread, Exception: " + e.Message);
                        isFailed = true;
                        isRunning = false;
                    }
                }
                catch (ArgumentNullException e)
                {
                    Trace.WriteLine(TraceLevel.Error, "Exception: " + e.Message);
                }
                catch (SynchronizationLockException e)
                {
                    Trace.WriteLine(TraceLevel.Error, "Exception: " + e.Message);
                }
                finally
                {
                    Monitor.Exit(mutex);
                }
            }

            /// <summary>
            /// Stops the update.
            /// </summary>
            public void Stop()
            {
                try
                {
                    Monitor.Enter(mutex);
                    isRunning = false;
                    thread.Abort();
                }
                catch (Exception e)
                {
                    Trace.WriteLine(TraceLevel.Error, "Exception: " + e.Message);
                }
                finally
                {
                    Monitor.Exit(mutex);
                }
            }

            /// <summary>
            /// Returns if worker thread is running.
            /// </summary>
            /// <returns>Running state</returns>
            public bool IsRunning()
            {
                try
                {
                    Monitor.Enter(mutex);
                    return isRunning;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(TraceLevel.Error, "Exception: " + e.Message);
                }
                finally
                {
                    Monitor.Exit(mutex);
                }
                return isRunning;
            }

            /// <summary>
            /// Returns if worker thread state is within failed state.
            /// </summary>
            /// <returns>Failed state</returns>
            public bool IsFailed()
            {
                try
                {
                    Monitor.Enter(mutex);
                    return isFailed;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(TraceLevel.Error, "Exception: " + e.Message);
                }
                finally
                {
                    Monitor.Exit(mutex);
                }
                return isFailed;
            }

            /// <summary>
            /// Returns if worker thread is started.
            /// </summary>
            /// <returns>Started state</returns>
            public bool IsStarted()
            {
                try
                {
                    Monitor.Enter(mutex);
                    return isStarted;
                }
                catch (Exception e)
                {
                    Trace.WriteLine(TraceLevel.Error, "Exception: " + e.Message);
                }
                finally
                {
                    Monitor.Exit(mutex);
                }
                return isStarted;
            }

            /// <summary>
            /// Sets the chunked acknowledgement.
            /// </summary>
            /// <param name="data">The chunked data acknowledgement.</param>
            public void SetChunkedAck(ChunkedDataAck data)
            {
                try
                {
                    // Unlike OnNext, this stores the ack without checking the terminal, and then
                    // wakes the waiting upload loop.
                    Monitor.Enter(mutex);
                    chunkedDataAck = data;
                    Monitor.PulseAll(mutex);
                }
                catch (Exception e)
                {
                    Trace.WriteLine(TraceLevel.Error, "Exception: " + e.Message);
                }
                finally
                {
                    Monitor.Exit(mutex);
                }
            }

            /// <summary>
            /// Called when [dispose].
            /// </summary>
            public void Dispose()
            {
                try
                {
                    Monitor.Enter(mutex);
                    // Dropping the subscription first stops more acks from reaching a worker that
                    // is shutting down.
                    chunkedAckObservableDisposable?.Dispose();
                    if (isRunning)
                    {
                        Stop();
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(TraceLevel.Error, "Exception: " + e.Message);
                }
                finally
                {
                    Monitor.Exit(mutex);
                }
            }

            /// <summary>
            /// This is the IObserver callback from the shared ack subject. It runs on the thread
            /// that called OnNext on the subject, which is the parser task handling the device's
            /// UpdateChunkAck message.
            /// </summary>
            public void OnNext(ChunkDataAckContainer value)
            {
                try
                {
                    Monitor.Enter(mutex);
                    // All workers see every ack from every terminal. Only acks whose terminal name
                    // equals this worker's terminal are kept.
                    if (value.TerminalName == terminalName)
                    {
                        chunkedDataAck = value.ChunkedDataAck;
                        Monitor.PulseAll(mutex);
                    }
                }
                catch (Exception e)
                {
                    Trace.WriteLine(TraceLevel.Error, "Exception: " + e.Message);
                }
                finally
                {
                    Monitor.Exit(mutex);
                }
            }

            public void OnError(Exception error)
            {
                Trace.WriteLine(TraceLevel.Error, "Update chunk observable error, Exception: " + error.Message);
            }

            /// <summary>
            /// The subject completes when the server manager is disposed. Each subscribed worker
            /// then disposes itself, which drops its subscription.
            /// </summary>
            public void OnCompleted()
            {
                Dispose();
            }

            /// <summary>
            /// Runs this instance.
            /// </summary>
            private void Run()
            {
                try
                {
                    Monitor.Enter(mutex);
                    // The subscription is made inside Run while the mutex is held. An ack cannot
                    // be stored until this thread waits, because OnNext must take the same mutex.
                    // The subject is shared by every worker of this manager.
                    chunkedAckObservableDisposable = serverManager.chunkedDataAckPublisher
                        .ObserveOn(System.Reactive.Concurrency.Scheduler.CurrentThread)
                        .Subscribe(this);
                    isRunning = true;
                    try
                    {
                        fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
                        var size = (int)fileStream.Length;
                        // An empty file is reported as a failed update straight away, and nothing
                        // is sent.
                        if (size == 0)
                        {
                            isFailed = true;
                            // The worker holds no client object, so the result is reported with a
                            // sender built from the terminal name, marked not connected, with an
                            // undefined generation.
                            serverManager.UpdateResultEvent?.AsyncSafeInvoke(new DeviceSender(terminalName, false, ClientHwGenerations.Undefined), new SetActionEventArgs(terminalName, false));
                            return;
                        }
                        var remained = size;
                        var sentSize = 0;
                        while (isRunning && remained > 0)
                        {
                            // Every chunk is ChunkSize bytes except the last, which holds the
                            // remainder. A 2,621,440-byte file goes out as 1,048,576 + 1,048,576 +
                            // 524,288 bytes, numbered as parts 1, 2 and 3.
                            var chunk = remained > ChunkSize ? new byte[ChunkSize] : new byte[remained];
                            try
                            {
                                var bytesRead = fileStream.Read(chunk, 0, chunk.Length);
                                // A read of zero bytes ends the loop early without raising a
                                // result event.
                                if (bytesRead == 0)
                                {
                                    break;
                                }
                                // The part number goes up before the chunk is built, so the first
                                // chunk sent is part 1. This value is also what the incoming ack
                                // is compared against.
                                lastPart++;
                                sentSize += bytesRead;
                                remained -= bytesRead;
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine(TraceLevel.Error, "Error reading chunk from update file, Exception: " + e.Message);
                                isFailed = true;
                                serverManager.UpdateResultEvent?.AsyncSafeInvoke(new DeviceSender(terminalName, false, ClientHwGenerations.Undefined), new SetActionEventArgs(terminalName, false));
                                break;
                            }
                            // The third argument marks the final chunk. It is true only when no
                            // bytes remain after this read, so exactly one chunk of a fully read
                            // file carries it.
                            var chunkData = new ChunkedDataModel(chunk, lastPart, remained == 0, updateType);
                            try
                            {
                                SendChunk(chunkData);
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine(TraceLevel.Error, "Error sending update file chunk, Exception: " + e.Message);
                                isFailed = true;
                                serverManager.UpdateResultEvent?.AsyncSafeInvoke(new DeviceSender(terminalName, false, ClientHwGenerations.Undefined), new SetActionEventArgs(terminalName, false));
                                break;
                            }
                            // The ack is cleared before each wait so that an ack left over from
                            // the previous chunk cannot satisfy the check that follows.
                            chunkedDataAck = null;
                            try
                            {
                                // Monitor.Wait gives up the mutex while it waits. That lets OnNext
                                // or SetChunkedAck on another thread take the lock, store the ack
                                // and call PulseAll. The loop goes on after one of those pulses,
                                // or with no ack after the settings' UpdateAckTimeout, and it
                                // holds the mutex again when it does.
                                Monitor.Wait(mutex, serverManager.settings.UpdateAckTimeout);
                            }
                            catch (Exception e)
                            {
                                Trace.WriteLine(TraceLevel.Error, "Waiting for update chunk ack failed with exception: " + e.Message);
                            }
                            // A chunk counts as delivered only when an ack arrived, its Part
                            // equals the number of the chunk just sent and its Result is true.
                            // Parts start at 1. A missing ack, any other part number or a refusal
                            // ends the upload and raises UpdateResultEvent with false.
                            if (chunkedDataAck == null || lastPart != chunkedDataAck.Part || !chunkedDataAck.Result)
                            {
                                isFailed = true;
                                serverManager.UpdateResultEvent?.AsyncSafeInvoke(new DeviceSender(terminalName, false, ClientHwGenerations.Undefined), new SetActionEventArgs(terminalName, false));
                                break;
                            }
                            // Progress is published only after the device acknowledged the chunk,
                            // so it reflects confirmed parts.
                            PublishProgress(size, sentSize);
                        }
                    }
                    catch (Exception e)
                    {
                        Trace.WriteLine(TraceLevel.Error, "Error opening update file, Exception: " + e.Message);
                        isFailed = true;
                        serverManager.UpdateResultEvent?.AsyncSafeInvoke(new DeviceSender(terminalName, false, ClientHwGenerations.Undefined), new SetActionEventArgs(terminalName, false));
                    }
                    finally
                    {
                        fileStream?.Close();
                    }
                }
                finally
                {
                    // The running flag is cleared and the mutex released before Dispose. Dispose
                    // takes the mutex again, and because isRunning is already false it does not
                    // call Stop from the worker thread itself.
                    isRunning = false;
                    Monitor.Exit(mutex);
                    Dispose();
                }
            }

            /// <summary>
            /// Sends the chunk.
            /// </summary>
            /// <param name="data">The data.</param>
            private void SendChunk(ChunkedDataModel data)
            {
                var topic = string.Format(Topics.SoftwareUpdates, terminalName);
                var chunk = data?.Serialize();
                if (chunk != null && chunk.Length != 0)
                {
                    serverManager.tiaraBroker.PublishRequest(topic, chunk, 0, false);
                }
            }

            /// <summary>
            /// Publishes progress info.
            /// </summary>
            /// <param name="size">The size.</param>
            /// <param name="sent">The sent amount.</param>
            private void PublishProgress(int size, int sent)
            {
                int percent;
                // The full upload is reported as exactly 100. The float division path is used only
                // for partial progress.
                if (sent == size)
                {
                    percent = 100;
                }
                else
                {
                    // Progress is the bytes sent so far as a whole percent, truncated. For
                    // example, 1,048,576 of 2,621,440 bytes is 0.4 × 100, which is 40.
                    percent = (int)(((float)sent / (float)size) * 100.0f);
                }
                FileUploadProgressInfoEvent?.AsyncSafeInvoke(this, new ProgressInfoEventArgs(terminalName, percent));
            }
        }
    }
}
