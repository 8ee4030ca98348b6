/*
 * Reports device storage figures as long values: counts of users, traffic logs, error logs, device
 * logs, fingerprints and faces, plus total, used and free database space.
 */
namespace ObdaLor.Api.Models
{
    public class DeviceStorageModel
    {
        public DeviceStorageModel()
        {
        }

        /// <summary>
        /// This constructor omits the remaining-traffic-log count, which stays zero.
        /// </summary>
        public DeviceStorageModel(long totalUsers, long totalTrafficLogs, long totalErrorLogs, long totalDeviceLogs, long totalFingers, long totalFaces, long totalDatabaseSpace, long totalDatabaseUsedSpace, long totalDatabaseFreeSpace)
        {
            TotalUsers = totalUsers;
            TotalTrafficLogs = totalTrafficLogs;
            TotalErrorLogs = totalErrorLogs;
            TotalDeviceLogs = totalDeviceLogs;
            TotalFingers = totalFingers;
            TotalFaces = totalFaces;
            TotalDatabaseSpace = totalDatabaseSpace;
            TotalDatabaseUsedSpace = totalDatabaseUsedSpace;
            TotalDatabaseFreeSpace = totalDatabaseFreeSpace;
        }

        /// <summary>
        /// Same as the nine-argument form but also sets TotalRemainedTrafficLogs, taken as the
        /// third parameter. From that position on, the arguments shift by one compared with the
        /// shorter overload, so positional calls must match the intended overload.
        /// </summary>
        public DeviceStorageModel(long totalUsers, long totalTrafficLogs, long totalRemainedTrafficLogs, long totalErrorLogs, long totalDeviceLogs, long totalFingers, long totalFaces, long totalDatabaseSpace, long totalDatabaseUsedSpace, long totalDatabaseFreeSpace)
        {
            TotalUsers = totalUsers;
            TotalTrafficLogs = totalTrafficLogs;
            TotalRemainedTrafficLogs = totalRemainedTrafficLogs;
            TotalErrorLogs = totalErrorLogs;
            TotalDeviceLogs = totalDeviceLogs;
            TotalFingers = totalFingers;
            TotalFaces = totalFaces;
            TotalDatabaseSpace = totalDatabaseSpace;
            TotalDatabaseUsedSpace = totalDatabaseUsedSpace;
            TotalDatabaseFreeSpace = totalDatabaseFreeSpace;
        }

        public long TotalUsers { get; set; }
        public long TotalTrafficLogs { get; set; }
        public long TotalRemainedTrafficLogs { get; set; }
        public long TotalErrorLogs { get; set; }
        public long TotalDeviceLogs { get; set; }
        public long TotalFingers { get; set; }
        public long TotalFaces { get; set; }
        /// <summary>
        /// The space figures are stored as given; nothing here checks that used plus free equals
        /// total.
        /// </summary>
        public long TotalDatabaseSpace { get; set; }
        public long TotalDatabaseUsedSpace { get; set; }
        public long TotalDatabaseFreeSpace { get; set; }
    }
}
