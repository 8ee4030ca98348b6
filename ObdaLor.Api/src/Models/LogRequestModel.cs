/*
 * LogBaseModel holds the fields shared by traffic log entries: user, time, device name, traffic
 * type, image and sync flag. LogRequestModel describes a query for one user's logs over a start
 * and end time and a page.
 */
namespace ObdaLor.Api.Models
{
    public class LogBaseModel
    {
        public LogBaseModel()
        {
        }

        /// <summary>
        /// Id is not part of this base; TrafficLogDataModel adds it.
        /// </summary>
        public LogBaseModel(long userId, long time, string device, long trafficType, byte[] image, bool sync)
        {
            UserId = userId;
            Time = time;
            Device = device;
            TrafficType = trafficType;
            Image = image;
            Sync = sync;
        }

        public long UserId { get; set; }
        public long Time { get; set; }
        public string Device { get; set; }
        public long TrafficType { get; set; }
        public byte[] Image { get; set; }
        public bool Sync { get; set; }
    }

    public class LogRequestModel
    {
        public LogRequestModel()
        {
            // Every field starts at zero, the same as the property defaults.
            UserId = 0;
            StartDate = 0;
            EndDate = 0;
            Page = 0;
        }

        public LogRequestModel(long userId, long startDate, long endDate, int page)
        {
            UserId = userId;
            StartDate = startDate;
            EndDate = endDate;
            Page = page;
        }

        public long UserId { get; set; }
        public long StartDate { get; set; }
        public long EndDate { get; set; }
        public int Page { get; set; }
    }
}
