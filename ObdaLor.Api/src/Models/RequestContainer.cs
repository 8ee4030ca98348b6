/*
 * Pairs a one-byte command code with a payload carried as a string.
 */
namespace ObdaLor.Api.Models
{
    public class RequestContainer
    {
        public RequestContainer()
        {
        }

        public RequestContainer(byte command, string payload)
        {
            Command = command;
            Payload = payload;
        }

        public byte Command { get; set; }
        public string Payload { get; set; }
    }
}
