/*
 * Summarises one user with the same id, name, verification, relay, lock, level and date fields as
 * UserInfoModel. The password becomes a bool, and cards, fingerprints and faces become int counts
 * instead of arrays.
 */
namespace ObdaLor.Api.Models
{
    public class UserInfoSummaryModel
    {
        public UserInfoSummaryModel()
        {
        }

        /// <summary>
        /// In these parameters, level comes after locked, unlike the UserInfoModel constructor, so
        /// positional callers must follow this order.
        /// </summary>
        public UserInfoSummaryModel(long id, string name, long verificationType,
            bool openRelay1, bool openRelay2, bool locked, long level,
            long? startDate, long? endDate, bool password, int cards, int fingerprints, int faces)
        {
            Id = id;
            Name = name;
            VerificationType = verificationType;
            OpenRelay1 = openRelay1;
            OpenRelay2 = openRelay2;
            Locked = locked;
            Level = level;
            StartDate = startDate;
            EndDate = endDate;
            Password = password;
            Cards = cards;
            Fingerprints = fingerprints;
            Faces = faces;
        }

        public long Id { get; set; }
        public string Name { get; set; }

        public long VerificationType { get; set; }

        public bool OpenRelay1 { get; set; }

        public bool OpenRelay2 { get; set; }

        public bool Locked { get; set; }

        public long Level { get; set; }

        public long? StartDate { get; set; }

        public long? EndDate { get; set; }

        /// <summary>
        /// This is a bool here, not the string held by UserInfoModel.Password.
        /// </summary>
        public bool Password { get; set; }

        public int Cards { get; set; }

        public int Fingerprints { get; set; }

        public int Faces { get; set; }
    }
}
