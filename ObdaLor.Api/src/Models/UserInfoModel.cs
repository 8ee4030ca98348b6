/*
 * Carries the full record of one user: id, name, picture bytes, verification type, level, two
 * relay flags, lock state, optional start and end dates, password, and arrays of cards,
 * fingerprints and faces.
 */
namespace ObdaLor.Api.Models
{
    public class UserInfoModel
    {
        public UserInfoModel()
        {
        }

        /// <summary>
        /// Each argument is assigned to its matching property; arrays and the image are stored by
        /// reference, so later changes by the caller show through.
        /// </summary>
        public UserInfoModel(long id, string name, byte[] image, long verificationType, long level, bool openRelay1,
            bool openRelay2, bool locked, long? startDate, long? endDate, string password, string[] cards,
            FingerprintModel[] fingerprints, FaceModel[] faces)
        {
            Id = id;
            Name = name;
            Image = image;
            VerificationType = verificationType;
            Level = level;
            OpenRelay1 = openRelay1;
            OpenRelay2 = openRelay2;
            Locked = locked;
            StartDate = startDate;
            EndDate = endDate;
            Password = password;
            Cards = cards;
            Fingerprints = fingerprints;
            Faces = faces;
        }

        public long Id { get; set; }
        public string Name { get; set; }
        public byte[] Image { get; set; }

        public long VerificationType { get; set; }

        public long Level { get; set; }

        public bool OpenRelay1 { get; set; }

        public bool OpenRelay2 { get; set; }

        public bool Locked { get; set; }

        /// <summary>
        /// StartDate and EndDate are nullable, so null means no date was given; the parameterless
        /// constructor leaves them null.
        /// </summary>
        public long? StartDate { get; set; }

        public long? EndDate { get; set; }

        public string Password { get; set; }

        public string[] Cards { get; set; }

        public FingerprintModel[] Fingerprints { get; set; }

        public FaceModel[] Faces { get; set; }
    }
}
