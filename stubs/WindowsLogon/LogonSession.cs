// Stand-in for the Windows sign-in service (log on as another account, log off again): it checks the account name's form and keeps who is signed in, without asking any account database.
using System;

namespace WindowsLogon {
  /// <summary>An account signed in on top of the process user, until it is disposed.</summary>
  internal sealed class LogonSession : IDisposable {
    /// <summary>The signed-in account as DOMAIN\user, or null when the process user is in force.</summary>
    public static string CurrentAccount { get; private set; }

    private readonly string previous;

    private LogonSession(string account) {
      previous = CurrentAccount;
      CurrentAccount = account;
    }

    /// <summary>Signs in "user", "DOMAIN\user" or "user@domain"; a malformed name throws.</summary>
    public static LogonSession LogOn(string account, string password) {
      string domain = Environment.UserDomainName, user = (account ?? "").Trim();
      int at = user.IndexOf('\\');
      if(at >= 0) {
        domain = user.Substring(0, at);
        user = user.Substring(at + 1);
      }
      else if(user.IndexOf('@') > 0) {
        domain = user.Substring(user.IndexOf('@') + 1);
        user = user.Substring(0, user.IndexOf('@'));
      }
      if(user.Length == 0 || domain.Length == 0 || user.IndexOfAny("\\/@\"[]:|<>+=;,?*".ToCharArray()) >= 0) {
        throw new UnauthorizedAccessException("The user name or password is incorrect.");
      }
      return new LogonSession(domain + "\\" + user);
    }

    public void Dispose() {
      CurrentAccount = previous;
    }
  }
}
