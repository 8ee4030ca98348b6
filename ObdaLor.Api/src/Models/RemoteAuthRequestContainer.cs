/*
 * Gathers the inputs of one authentication request: user id, card string, password string, and
 * face and fingerprint data as byte arrays. The full constructor chains to the empty one before
 * setting each field.
 */
namespace ObdaLor.Api.Models
{
    public class RemoteAuthRequestContainer
    {
        public RemoteAuthRequestContainer()
        {

        }

        public RemoteAuthRequestContainer(long userId, string card, string password, byte[] face, byte[] fingerprint) : this()
        {
            UserId = userId;
            Card = card;
            Password = password;
            Face = face;
            Fingerprint = fingerprint;
        }

        public long UserId { get; set; }
        public string Card { get; set; }
        public string Password { get; set; }
        public byte[] Face { get; set; }
        public byte[] Fingerprint { get; set; }
    }
}
