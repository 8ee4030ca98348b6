using WindowsLogon;

namespace CertificateSelector {
  /// <summary>Signs in another Windows account, whose user stores are then listed, and back out again.</summary>
  internal class UserManager {
    private LogonSession session;

    public void LogonUser(string user, string password) {
      LogonSession next = LogonSession.LogOn(user, password);
      LogoffUser();
      session = next;
    }

    /// <summary>Back to the process user; does nothing when no one is signed in.</summary>
    public void LogoffUser() {
      if(session != null) {
        session.Dispose();
        session = null;
      }
    }
  }
}
