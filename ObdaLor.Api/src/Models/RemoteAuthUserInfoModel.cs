/*
 * Describes a user for remote authentication: id, name, optional image, verification type, level,
 * the OpenRelay1 and OpenRelay2 flags, a locked flag and a log time. Both constructors set every
 * field, except that the shorter one leaves Image null. Neither is parameterless, so every
 * instance is built with all these values supplied.
 */
namespace ObdaLor.Api.Models
{
    public class RemoteAuthUserInfoModel
    {
        public RemoteAuthUserInfoModel(long id, string name, long verificationType, long level, bool openRelay1, bool openRelay2, bool locked, long logTime)
        {
            Id = id;
            Name = name;
            VerificationType = verificationType;
            Level = level;
            OpenRelay1 = openRelay1;
            OpenRelay2 = openRelay2;
            Locked = locked;
            LogTime = logTime;
        }

        public RemoteAuthUserInfoModel(long id, string name, byte[] image, long verificationType, long level, bool openRelay1, bool openRelay2, bool locked, long logTime)
        {
            Id = id;
            Name = name;
            Image = image;
            VerificationType = verificationType;
            Level = level;
            OpenRelay1 = openRelay1;
            OpenRelay2 = openRelay2;
            Locked = locked;
            LogTime = logTime;
        }

        public long Id { get; set; }
        public string Name { get; set; }
        public byte[] Image { get; set; }
        public long VerificationType { get; set; }
        public long Level { get; set; }
        public bool OpenRelay1 { get; set; }
        public bool OpenRelay2 { get; set; }
        public bool Locked { get; set; }
        public long LogTime { get; set; }
    }
}
