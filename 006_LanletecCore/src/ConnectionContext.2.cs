using System;
using System.DirectoryServices.Protocols;

namespace Lanletec.Core
{
    /// <summary>
    /// Holds one open LDAP connection with the port, naming contexts and lockout duration read for
    /// that domain controller.
    /// </summary>
    public class ConnectionContext
    {
        public ConnectionContext(LdapConnection connection, int port,
            NamingContext namingContext, TimeSpan lockouDuration)
        {
            NamingContext = namingContext;
            LockouDuration = lockouDuration;
            Connection = connection;
            Port = port;
        }

        public NamingContext NamingContext { get; private set; }
        public TimeSpan LockouDuration { get; private set; }
        public LdapConnection Connection { get; private set; }
        public int Port { get; private set; }
        public bool IsGc
        {
            // Port 3268 is the global catalog LDAP port, so any other port, including 389, counts
            // as a plain domain controller.
            get { return Port == 3268; }
        }

    }
}
