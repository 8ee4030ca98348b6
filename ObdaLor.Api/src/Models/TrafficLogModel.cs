/*
 * Holds one page of traffic log entries and a separate list of log ids. TrafficLogModel adds a
 * total page count and a log array to the user, date range and page fields of LogRequestModel.
 */
using System.ComponentModel.DataAnnotations;

namespace ObdaLor.Api.Models
{
    public class TrafficLogModel : LogRequestModel
    {
        public TrafficLogModel()
        {
        }

        /// <summary>
        /// The first four arguments go to the base constructor; only TotalPages and Logs are set
        /// here.
        /// </summary>
        public TrafficLogModel(long userId, long startDate, long endDate, int page, int totalPages,
            TrafficLogDataModel[] logs)
            : base(userId, startDate, endDate, page)
        {
            TotalPages = totalPages;
            Logs = logs;
        }

        public int TotalPages { get; set; }
        public TrafficLogDataModel[] Logs { get; set; }
    }


    public class TrafficLogSyncMarkModel
    {
        public TrafficLogSyncMarkModel()
        {
        }

        public TrafficLogSyncMarkModel(long[] ids)
        {
            Ids = ids;
        }

        public long[] Ids { get; set; }
    }
}
