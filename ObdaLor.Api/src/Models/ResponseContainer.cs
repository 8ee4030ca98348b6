/*
 * Pairs a one-byte command code with a success flag and a string payload; it has the same shape as
 * RequestContainer plus the result.
 */
namespace ObdaLor.Api.Models
{
    public class ResponseContainer
    {
        public ResponseContainer()
        {
        }

        public ResponseContainer(byte command, bool result, string payload)
        {
            Command = command;
            Result = result;
            Payload = payload;
        }

        public byte Command { get; set; }
        public bool Result { get; set; }
        public string Payload { get; set; }
    }
}
