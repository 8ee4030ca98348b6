/*
 * Defines a paged device-log query and its answer. DeviceLogRequestModel holds a date range and a
 * page number, DeviceLogModel extends it with that page's entries and the total page count, and
 * DeviceLogDataModel is one entry with id, time, source and message.
 */
namespace ObdaLor.Api.Models
{
    public class DeviceLogDataModel
    {
        public DeviceLogDataModel()
        {
        }

        public DeviceLogDataModel(long id, long time, string source, string message)
        {
            Id = id;
            Time = time;
            Source = source;
            Message = message;
        }

        public long Id { get; set; }
        public long Time { get; set; }
        public string Source { get; set; }
        public string Message { get; set; }
    }

    public class DeviceLogModel : DeviceLogRequestModel
    {
        public DeviceLogModel() { }

        /// <summary>
        /// Range and page are stored through the base constructor, so a reply carries the same
        /// fields as the request type it extends.
        /// </summary>
        public DeviceLogModel(DeviceLogDataModel[] logs, int totalPages, long startDate, long endDate, int page) : base(startDate, endDate, page)
        {
            Logs = logs;
            TotalPages = totalPages;
        }

        public int TotalPages { get; set; }
        public DeviceLogDataModel[] Logs { get; set; }
    }

    public class DeviceLogRequestModel
    {
        public DeviceLogRequestModel()
        {
            // Start, end and page all begin at zero.
            StartDate = EndDate = Page = 0;
        }

        public DeviceLogRequestModel(long startDate, long endDate, int page)
        {
            StartDate = startDate;
            EndDate = endDate;
            Page = page;
        }

        public long StartDate { get; set; }
        public long EndDate { get; set; }
        public int Page { get; set; }
    }
}
