/*
 * Holds a ClockTypes value as its integer code, which can be set through the constructor,
 * SetClockType or the property, and read back through GetClockType.
 */
using ObdaLor.Api.Definition;

namespace ObdaLor.Api.Models
{
    public class ClockTypeModel
    {
        public ClockTypeModel()
        {

        }

        public ClockTypeModel(ClockTypes clock)
        {
            ClockType = (int)clock;
        }

        public int ClockType { get; set; }

        public void SetClockType(ClockTypes clock)
        {
            ClockType = (int)clock;
        }

        public int GetClockType()
        {
            return ClockType;
        }
    }
}
