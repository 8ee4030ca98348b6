/*
 * Groups all device settings into one object made of nested holder classes, one per area: LAN,
 * Wi-Fi, server connection, NTP, serial, general, date and time, region, voice, power saving,
 * fingerprint, face recognition, card reader, background, camera, approval and messages. Each
 * holder is a plain set of properties typed with Definition types, strings, ints, bools or a
 * float. No holder validates its values, and a holder property that is never assigned stays null.
 */
using ObdaLor.Api.Definition;
using System;

namespace ObdaLor.Api.Models
{
    public class TiaraSettingsModel
    {
        #region settings
        public LanSettingHolder LanSetting { get; set; }
        public WiFiSettingHolder WiFiSetting { get; set; }
        public ServerSettingHolder ServerSetting { get; set; }
        public NtpServerSettingHolder NtpSetting { get; set; }
        public SerialSettingHolder SerialSetting { get; set; }
        public GeneralSettingHolder GeneralSetting { get; set; }
        public DateTimeSettingHolder DateTimeSetting { get; set; }
        public RegionSettingHolder RegionSetting { get; set; }
        public VoiceSettingHolder VoiceSetting { get; set; }
        public PowerSavingSettingHolder PowerSavingSetting { get; set; }
        public FingerprintSettingHolder FingerprintSetting { get; set; }
        public FaceRecognitionSettingHolder FaceRecognitionSetting { get; set; }
        public CardReaderSettingHolder CardReaderSetting { get; set; }
        public BackgroundSettingHolder BackgroundSetting { get; set; }
        public CameraSettingHolder CameraSetting { get; set; }
        public ApprovalSettingHolder ApprovalSetting { get; set; }
        public MessageSettingHolder MessageSetting { get; set; }
        #endregion

        /// <summary>
        /// LanSettingType selects the mode; static IP, gateway, mask, DNS and MAC are kept as text
        /// with no parsing.
        /// </summary>
        public class LanSettingHolder
        {
            public LanSettingTypes LanSettingType { get; set; }
            public string LanStaticIP { get; set; }
            public string LanDefaultGateway { get; set; }
            public string LanSubnetMask { get; set; }
            public string LanDns1 { get; set; }
            public string LanDns2 { get; set; }
            public string LanMac { get; set; }
        }

        /// <summary>
        /// Holds the Wi-Fi power switch, SSID and password, plus the same addressing strings as the
        /// LAN holder, all stored as given.
        /// </summary>
        public class WiFiSettingHolder
        {
            public bool WiFiPower { get; set; }
            public WifiSettingTypes WifiSettingType { get; set; }
            public string WiFiSSID { get; set; }
            public string WiFiPassword { get; set; }
            public string WiFiStaticIP { get; set; }
            public string WiFiDefaultGateway { get; set; }
            public string WiFiSubnetMask { get; set; }
            public string WiFiDns1 { get; set; }
            public string WiFiDns2 { get; set; }
        }

        /// <summary>
        /// Server connection settings: address and int port, terminal id and name, password,
        /// communication type, secure-connection flag, int timeout and keep-alive with no unit
        /// fixed here, a Qos level and a session-keeping flag.
        /// </summary>
        public class ServerSettingHolder
        {
            public string ServerIP { get; set; }
            public string TerminalId { get; set; }
            public string TerminalName { get; set; }
            public int ServerPortNumber { get; set; }
            public string ServerPassword { get; set; }
            public CommunicationTypes CommunicationType { get; set; }
            public bool UseSecureConnection { get; set; }
            public int ConnectionTimeout { get; set; }
            public int ConnectionKeepAlive { get; set; }
            public Qos ConnectionQuality { get; set; }
            public bool KeepSession { get; set; }
        }

        /// <summary>
        /// Holds whether to sync with an NTP server, the refresh interval as an int with no range
        /// check, and the server URL string.
        /// </summary>
        public class NtpServerSettingHolder
        {
            public bool NtpServerSync { get; set; }
            public int NtpServerRefreshSeconds { get; set; }
            public string NtpServerUrl { get; set; }
        }

        /// <summary>
        /// Holds only the RS232 traffic-log mode.
        /// </summary>
        public class SerialSettingHolder
        {
            public RS232TrafficLogTypes RS232TrafficLogStatus { get; set; }
        }

        /// <summary>
        /// Holds only the device authentication mode.
        /// </summary>
        public class GeneralSettingHolder
        {
            public DeviceAuthenticationModes AuthenticationMode { get; set; }
        }

        /// <summary>
        /// Keeps date display type and clock type as their Definition types, whereas DateTypeModel
        /// and ClockTypeModel keep integer codes.
        /// </summary>
        public class DateTimeSettingHolder
        {
            public DateTypes DisplayDateType { get; set; }
            public ClockTypes ClockType { get; set; }
        }

        /// <summary>
        /// TimeZone is a plain string here, as it is in DeviceTimeZoneModel.
        /// </summary>
        public class RegionSettingHolder
        {
            public Languages Language { get; set; }
            public string TimeZone { get; set; }
        }

        /// <summary>
        /// Holds three int volumes and several disable flags. DisableAllVoice sits beside the finer
        /// flags, and nothing here ties them together.
        /// </summary>
        public class VoiceSettingHolder
        {
            public int TrafficVerificationVolume { get; set; }
            public int KeyPadToneVolume { get; set; }
            public int MenuButtonVolume { get; set; }
            public bool DisableAllVoice { get; set; }
            public bool DisableProgressVoice { get; set; }
            public bool DisableAlarmVoice { get; set; }
            public bool DisableKeypadVoice { get; set; }
            public bool DisableIdentificationVoice { get; set; }
            public bool DisableTalkingVoice { get; set; }
            public Voices DefaultVoiceType { get; set; }
        }

        /// <summary>
        /// Holds a master power-saving flag; per-part flags for reader, fingerprint, backlight,
        /// keyboard backlight and Wi-Fi; an int duration; and an int LCD brightness. None of these
        /// is range-checked.
        /// </summary>
        public class PowerSavingSettingHolder
        {
            public bool PowerSavingStatus { get; set; }
            public bool ReaderPowerSavingStatus { get; set; }
            public bool FingerprintPowerSavingStatus { get; set; }
            public bool BacklightPowerSavingStatus { get; set; }
            public bool KeyboardBacklightPowerSavingStatus { get; set; }
            public int PowerSavingDuration { get; set; }
            public bool WiFiPowerSavingStatus { get; set; }
            public int LcdBrightness { get; set; }
        }

        /// <summary>
        /// Holds fingerprint sensor power, auto-read and similar-check flags, three int levels for
        /// identify, verify and minimum quality, and the template type.
        /// </summary>
        public class FingerprintSettingHolder
        {
            public bool FingerprintPower { get; set; }
            public bool FingerprintAutoRead { get; set; }
            public bool FingerprintSimilarCheck { get; set; }
            public int FingerprintIdentifyLevel { get; set; }
            public int FingerprintVerifyLevel { get; set; }
            public int FingerprintMinimumQuality { get; set; }
            public FingerprintTemplateTypes FingerprintTemplateType { get; set; }
        }

        /// <summary>
        /// FaceRecognitionQuality is the only float among the settings, and its range is not fixed
        /// here.
        /// </summary>
        public class FaceRecognitionSettingHolder
        {
            public bool FaceDetectionStatus { get; set; }
            public float FaceRecognitionQuality { get; set; }
        }

        /// <summary>
        /// Holds card reader power, duplicate-ignore flags for two internal readers and one
        /// external reader, and the external reader's type.
        /// </summary>
        public class CardReaderSettingHolder
        {
            public bool CardReaderPowerState { get; set; }
            public bool IgnoreDuplicatesForInternalOne { get; set; }
            public bool IgnoreDuplicatesForInternalTwo { get; set; }
            public bool IgnoreDuplicatesForExternalOne { get; set; }
            public ExternalReaderTypes ExternalReaderType { get; set; }
        }

        /// <summary>
        /// Holds the background image type, an int change timer, and a default image given as a
        /// string.
        /// </summary>
        public class BackgroundSettingHolder
        {
            public BackgroundImageTypes BackgroundImageType { get; set; }
            public int BackgroundChangeTimer { get; set; }
            public string DefaultBackgroundImage { get; set; }
        }

        /// <summary>
        /// Holds the traffic camera display type and two flags that split saving between
        /// authenticated and non-authenticated traffic.
        /// </summary>
        public class CameraSettingHolder
        {
            public TrafficCameraDisplayTypes TrafficCameraDisplayType { get; set; }
            public bool TrafficCameraSaveAuthenticated { get; set; }
            public bool TrafficCameraSaveNonAuthenticated { get; set; }
        }

        /// <summary>
        /// Holds flags for what is shown on approval (user id, finger image, name), plus JustCard
        /// and FingerprintOnTheCard as they stand.
        /// </summary>
        public class ApprovalSettingHolder
        {
            public bool DisplayUserIdOnApproval { get; set; }
            public bool DisplayUserFingerImageOnApproval { get; set; }
            public bool DisplayUserNameOnApproval { get; set; }
            public bool JustCard { get; set; }
            public bool FingerprintOnTheCard { get; set; }
        }

        /// <summary>
        /// Holds group message text with visible and hidden durations, like MessageDataModel's
        /// pair, plus a dialog duration and IgnoreDurationInSeconds, all as ints.
        /// </summary>
        public class MessageSettingHolder
        {
            public string GroupMessage { get; set; }
            public int GroupMessageVisibleDuration { get; set; }
            public int GroupMessageHiddenDuration { get; set; }
            public int MessageDialogDuration { get; set; }
            public int IgnoreDurationInSeconds { get; set; }
        }
    }
}
