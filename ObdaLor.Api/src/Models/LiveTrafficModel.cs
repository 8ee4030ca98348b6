/*
 * Extends a traffic log entry with a Valid flag. The first constructor passes id 0 to the base.
 * The second takes an id and puts valid last, so the two overloads differ in argument order.
 */
namespace ObdaLor.Api.Models
{
    public class LiveTrafficModel : TrafficLogDataModel
    {
        public LiveTrafficModel()
        {
        }

        public LiveTrafficModel(long userId, bool valid, long time, string device, long trafficType, byte[] image, bool sync)
            : base(0, userId, time, device, trafficType, image, sync)
        {
            Valid = valid;
        }

        public LiveTrafficModel(long id, long userId, long time, string device, long trafficType, byte[] image, bool sync, bool valid)
            : base(id, userId, time, device, trafficType, image, sync)
        {
            Valid = valid;
        }

        public bool Valid { get; set; }
    }
}
