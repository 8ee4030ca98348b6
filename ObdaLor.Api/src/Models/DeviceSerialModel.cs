/*
 * Wraps a device serial string in an object of its own.
 */
namespace ObdaLor.Api.Models
{
    public class DeviceSerialModel
    {
        public DeviceSerialModel()
        {
        }

        public DeviceSerialModel(string serial)
        {
            Serial = serial;
        }

        public string Serial { get; set; }
    }
}
