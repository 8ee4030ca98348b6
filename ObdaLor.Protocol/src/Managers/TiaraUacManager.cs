using System.Collections.Concurrent;

namespace ObdaLor.Protocol.Managers
{
    /// <summary>
    /// Checks the user name and password a terminal connects with. With no users added every
    /// terminal is accepted.
    /// </summary>
    public class TiaraUacManager
    {
        private readonly ConcurrentDictionary<string, string> users = new ConcurrentDictionary<string, string>();

        public void AddUser(string userName, string password)
        {
            users[userName] = password;
        }

        public bool UserAuthentication(string userName, string password)
        {
            if (users.IsEmpty)
            {
                return true;
            }
            return userName != null && users.TryGetValue(userName, out var known) && known == password;
        }
    }
}
