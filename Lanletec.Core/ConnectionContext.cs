using System.DirectoryServices.Protocols;

namespace Lanletec.Core
{
    /// <summary>
    /// One bound LDAP connection together with the per-domain data that queries need: the port,
    /// naming contexts and lockout duration read for that domain controller.
    /// </summary>
    public class ConnectionContext
    {
        public ConnectionContext(LdapConnection connection, int port, NamingContext namingContext, System.TimeSpan lockouDuration)
        {
            Connection = connection;
            Port = port;
            // The port decides the role: 389 or 636 means DC, and 3268 or 3269 means GC. Any other
            // port leaves both flags false.
            IsDc = port == 389 || port == 636;
            IsGc = port == 3268 || port == 3269;
            NamingContext = namingContext;
            LockouDuration = lockouDuration;
        }

        public System.TimeSpan LockouDuration { get; private set; }

        /// <summary>
        /// Null for GC connections.
        /// </summary>
        public NamingContext NamingContext { get; private set; }

        public int Port { get; private set; }

        public bool IsGc { get; private set; }

        public bool IsDc { get; private set; }

        public LdapConnection Connection { get; private set; }

        public override string ToString()
        {
            return string.Format("Connection to '{0}', IsDc {1}, IsGc {2}, {3}", Connection.Directory, IsDc, IsGc, NamingContext);
        }
    }
}
