/*
 * Adds an Id to the shared log fields of LogBaseModel. LiveTrafficModel builds on this type and
 * passes 0 as the id when it is constructed without one.
 */
namespace ObdaLor.Api.Models
{
    public class TrafficLogDataModel : LogBaseModel
    {
        public TrafficLogDataModel()
        {
        }

        public TrafficLogDataModel(long id, long userId, long time, string device, long trafficType, byte[] image, bool sync) : base(userId, time, device, trafficType, image, sync)
        {
            Id = id;
        }

        public long Id { get; set; }
    }
}
