/*
 * Holds a text message, the user ids it targets, and two int durations, one for display and one
 * for hidden time. No units are fixed here.
 */
namespace ObdaLor.Api.Models
{
    public class MessageDataModel
    {
        public MessageDataModel()
        {

        }

        public MessageDataModel(long[] users, string message, int displayDuration, int hiddenDuration)
        {
            Message = message;
            Users = users;
            DisplayDuration = displayDuration;
            HiddenDuration = hiddenDuration;
        }

        public long[] Users { get; set; }
        public string Message { get; set; }
        public int DisplayDuration { get; set; }
        public int HiddenDuration { get; set; }
    }
}
