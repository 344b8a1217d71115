// Stand-in for System.Diagnostics.Eventing.Reader's EventLogSession, which Mono lacks.
using System.Security;

namespace System.Diagnostics.Eventing.Reader
{
    public enum SessionAuthentication
    {
        Default = 0,
        Negotiate = 1,
        Kerberos = 2,
        Ntlm = 3
    }

    /// <summary>
    /// The computer whose logs a query reads, with the account it reads them as.
    /// </summary>
    public class EventLogSession : IDisposable
    {
        public EventLogSession(string server, string domain, string user, SecureString password, SessionAuthentication logOnType)
        {
            Server = server;
            Domain = domain;
            User = user;
            Password = password;
            LogOnType = logOnType;
        }

        public string Server { get; private set; }

        public string Domain { get; private set; }

        public string User { get; private set; }

        public SecureString Password { get; private set; }

        public SessionAuthentication LogOnType { get; private set; }

        public void Dispose()
        {
        }
    }
}
