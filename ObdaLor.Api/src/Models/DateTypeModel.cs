/*
 * Holds a DateTypes value as its integer code, which can be set through the constructor,
 * SetDateType or the property, and read back through GetDateType.
 */
using ObdaLor.Api.Definition;

namespace ObdaLor.Api.Models
{
    public class DateTypeModel
    {
        public DateTypeModel()
        {

        }

        public DateTypeModel(DateTypes date)
        {
            DateType = (int)date;
        }

        public int DateType { get; set; }

        public void SetDateType(DateTypes date)
        {
            DateType = (int)date;
        }

        public int GetDateType()
        {
            return DateType;
        }
    }
}
