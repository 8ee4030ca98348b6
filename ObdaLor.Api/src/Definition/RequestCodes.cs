/*
 * One-byte request codes, grouped in ranges by purpose: device queries, users and logs, date and
 * time, user editing, bulk user work, settings, and live data and updates. The byte base type
 * makes any value above 0xFF a compile error. Values 0x0F, 0x19 to 0x1F, 0x29 to 0x2F, 0x39 to
 * 0x3F, 0x44, 0x47 to 0x4F and 0x57 to 0x6F have no member.
 */
namespace ObdaLor.Api.Definition
{
    public enum RequestCodes : byte
    {
        /// <summary>
        /// 0x00 to 0x0E cover device locking and reads of status, time, language, version, storage
        /// and serial.
        /// </summary>
        GetDeviceInfo                 = 0x00,
        LockDevice                    = 0x01,
        GetFingerprintInfo            = 0x02,
        
        GetPowerStatus                = 0x03,
        GetNetworkStatus              = 0x04,
        GetReaderStatus               = 0x05,
        GetUsbDeviceStatus            = 0x06,

        GetRelayStatus                = 0x07,
        GetVolumeStatus               = 0x08,
        GetVoiceStatus                = 0x09,

        GetDateTimeInfo               = 0x0A,
        GetLanguage                   = 0x0B,
        GetVersionInfo                = 0x0C,
        GetStorageInfo                = 0x0D,
        GetSerial                     = 0x0E,

        /// <summary>
        /// 0x10 to 0x18 cover user ids and details, then log retrieval, deletion and sync marking.
        /// </summary>
        GetUserIds                    = 0x10,
        GetUserInformation            = 0x11,

        GetTrafficLog                 = 0x12,
        GetFailedLog                  = 0x13,
        GetDeviceLog                  = 0x14,
        DeleteDeviceLog               = 0x15,
        GetRemainedTrafficLog         = 0x16,
        MarkTrafficLogSynced          = 0x17,
        MassMarkTrafficLogSynced      = 0x18,

        /// <summary>
        /// 0x20 to 0x28 cover date, time, calendar, clock, serial, time zone and permissions.
        /// </summary>
        SetTime                       = 0x20,
        SetDate                       = 0x21,
        SetDateTime                   = 0x22,
        SetDateType                   = 0x23,

        SetClockType                  = 0x24,
        SetSerial                     = 0x25,
        
        SetTimeZone                   = 0x26,
        GetTimeZone                   = 0x27,

        SetPermissions                = 0x28,

        /// <summary>
        /// 0x30 to 0x38 cover user edits, log deletion and messages; 0x36 to 0x38 mirror the
        /// traffic-log codes 0x16 to 0x18 for failed logs.
        /// </summary>
        DeleteAllUsers                = 0x30,
        DeleteUser                    = 0x31,
        UpdateUser                    = 0x32,
        AddUser                       = 0x33,

        DeleteLogs                    = 0x34,
        SetMessage                    = 0x35,
        
        GetRemainedFailedLog          = 0x36,
        MarkFailedLogSynced           = 0x37,
        MassMarkFailedLogSynced       = 0x38,

        /// <summary>
        /// 0x40 to 0x46 cover bulk user transfer, then remote hardware access and face enrolment.
        /// </summary>
        GetMassUserInformation        = 0x40,
        AddMassUserInformation        = 0x41,
        DeleteMassUserInformation     = 0x42,

        GetMassUserInformationSummary = 0x43,

        RemoteHardwareAccess          = 0x45,
        RemoteFaceEnroll              = 0x46,

        /// <summary>
        /// 0x50 to 0x56 are get/set pairs for all settings and for individual settings groups,
        /// followed by reboot.
        /// </summary>
        GetAllSettings                = 0x50,
        SetAllSettings                = 0x51,

        GetTimeAttendanceSettings     = 0x52,
        SetTimeAttendanceSettings     = 0x53,

        GetSmartCardSettings          = 0x54,
        SetSmartCardSettings          = 0x55,

        Reboot                        = 0x56,

        /// <summary>
        /// 0x70 to 0x75 cover starting and stopping live traffic, images, and update results and
        /// chunk acknowledgements.
        /// </summary>
        GetRealTimeTrafficLog         = 0x70,
        StopRealTimeTrafficLog        = 0x71,
        GetScreenShot                 = 0x72,
        GetPicture                    = 0x73,
        UpdateResult                  = 0x74,
        UpdateChunkAck                = 0x75,

        /// <summary>
        /// Placed at 0xFF, outside every group above.
        /// </summary>
        Unknown                       = 0xFF,
    }
}
