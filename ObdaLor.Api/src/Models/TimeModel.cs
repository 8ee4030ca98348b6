/*
 * Holds a time of day as separate hour, minute and second ints. The constructor stores them
 * without range checks, so 25, 61, 61 are kept as given.
 */
namespace ObdaLor.Api.Models
{
    public class TimeModel
    {
        public TimeModel()
        {
        }

        public TimeModel(int hour, int min, int sec)
        {
            Hour = hour;
            Minute = min;
            Second = sec;
        }

        public int Second { get; set; }
        public int Minute { get; set; }
        public int Hour { get; set; }
    }
}
