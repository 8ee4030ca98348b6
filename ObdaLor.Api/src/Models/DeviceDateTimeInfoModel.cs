/*
 * Bundles a device's date, date display type, clock type and, optionally, its time zone into one
 * object. The four-argument constructor reuses the three-argument one and then adds the time zone;
 * otherwise TimeZoneModel stays null.
 */
namespace ObdaLor.Api.Models
{
    public class DeviceDateTimeInfoModel
    {
        public DeviceDateTimeInfoModel()
        {

        }

        public DeviceDateTimeInfoModel(DateModel dateModel, DateTypeModel dateTypeModel, ClockTypeModel clockTypeModel)
        {
            DateModel = dateModel;
            DateTypeModel = dateTypeModel;
            ClockTypeModel = clockTypeModel;
        }

        public DeviceDateTimeInfoModel(DateModel dateModel, DeviceTimeZoneModel timeZoneModel, DateTypeModel dateTypeModel, ClockTypeModel clockTypeModel) : this(dateModel, dateTypeModel, clockTypeModel)
        {
            TimeZoneModel = timeZoneModel;
        }

        public DateModel DateModel { get; set; }
        public DateTypeModel DateTypeModel { get; set; }
        public ClockTypeModel ClockTypeModel { get; set; }
        public DeviceTimeZoneModel TimeZoneModel { get; set; }
    }
}
