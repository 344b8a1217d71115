// Stand-in for System.DirectoryServices.Protocols (the LDAP client), whose Mono build throws
// NotImplementedException. Requests are answered from the directory file LdifDirectory reads.
// Only the members this program calls are here.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Text;
using Lanletec.Stubs.ActiveDirectory;

namespace System.DirectoryServices.Protocols
{
    public enum AuthType
    {
        Negotiate = 2
    }

    public enum SearchScope
    {
        Base = 0,
        OneLevel = 1,
        Subtree = 2
    }

    public enum SearchOption
    {
        DomainScope = 1
    }

    public class DirectoryException : Exception
    {
        public DirectoryException(string message)
            : base(message)
        {
        }
    }

    public class LdapException : DirectoryException
    {
        public LdapException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }

    public class LdapDirectoryIdentifier
    {
        public LdapDirectoryIdentifier(string server, int portNumber, bool fullyQualifiedDnsHostName, bool connectionless)
        {
            Server = server;
            PortNumber = portNumber;
        }

        internal string Server { get; private set; }

        internal int PortNumber { get; private set; }

        public override string ToString()
        {
            return Server + ":" + PortNumber;
        }
    }

    public class LdapSessionOptions
    {
        public int ProtocolVersion { get; set; }

        /// <summary>
        /// The DNS name of the bound server's domain.
        /// </summary>
        public string DomainName { get; internal set; }
    }

    /// <summary>
    /// A connection to one server of the directory file. Binding fails, as for an unreachable
    /// server, unless the file holds a domain controller (or a domain) of that name; the
    /// credential is not checked.
    /// </summary>
    public class LdapConnection : IDisposable
    {
        private readonly NetworkCredential _credential;
        private string _domainKey;

        public LdapConnection(LdapDirectoryIdentifier identifier, NetworkCredential credential, AuthType authType)
        {
            Directory = identifier;
            _credential = credential;
            SessionOptions = new LdapSessionOptions();
        }

        public LdapDirectoryIdentifier Directory { get; private set; }

        public TimeSpan Timeout { get; set; }

        public LdapSessionOptions SessionOptions { get; private set; }

        public void Bind(NetworkCredential credential)
        {
            var domainKey = LdifDirectory.Load().FindServerDomain(Directory.Server);
            if (domainKey == null)
            {
                throw new LdapException(81, "The LDAP server is unavailable: " + Directory);
            }
            _domainKey = domainKey;
            SessionOptions.DomainName = LdifDirectory.DomainName(domainKey);
        }

        /// <summary>
        /// Runs a search; with a PageResultRequestControl it returns one page and a
        /// PageResultResponseControl whose cookie is empty after the last page.
        /// </summary>
        public DirectoryResponse SendRequest(DirectoryRequest request)
        {
            if (_domainKey == null)
            {
                Bind(_credential);
            }
            var search = (SearchRequest) request;
            var entries = LdifDirectory.Load().Search(search.DistinguishedName, search.Filter, search.Scope, search.Attributes, _domainKey);
            var paging = search.Controls.OfType<PageResultRequestControl>().FirstOrDefault();
            if (paging == null)
            {
                return new SearchResponse(entries, new DirectoryControl[0]);
            }
            var offset = paging.Cookie != null && paging.Cookie.Length == 4 ? BitConverter.ToInt32(paging.Cookie, 0) : 0;
            var page = entries.Skip(offset).Take(paging.PageSize).ToList();
            var next = offset + page.Count;
            var cookie = next < entries.Count ? BitConverter.GetBytes(next) : new byte[0];
            return new SearchResponse(page, new DirectoryControl[] { new PageResultResponseControl(cookie) });
        }

        /// <summary>
        /// A connection to the directory file holds nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public abstract class DirectoryRequest
    {
        internal DirectoryRequest()
        {
            Controls = new DirectoryControlCollection();
        }

        public DirectoryControlCollection Controls { get; private set; }
    }

    public class SearchRequest : DirectoryRequest
    {
        public SearchRequest(string distinguishedName, string ldapFilter, SearchScope searchScope, params string[] attributeList)
        {
            DistinguishedName = distinguishedName;
            Filter = ldapFilter;
            Scope = searchScope;
            Attributes = attributeList;
        }

        internal string DistinguishedName { get; private set; }

        internal string Filter { get; private set; }

        internal SearchScope Scope { get; private set; }

        internal string[] Attributes { get; private set; }
    }

    public abstract class DirectoryResponse
    {
    }

    public class SearchResponse : DirectoryResponse
    {
        internal SearchResponse(IList<SearchResultEntry> entries, DirectoryControl[] controls)
        {
            Entries = new SearchResultEntryCollection(entries);
            Controls = controls;
        }

        public SearchResultEntryCollection Entries { get; private set; }

        public DirectoryControl[] Controls { get; private set; }
    }

    public class SearchResultEntryCollection : ReadOnlyCollection<SearchResultEntry>
    {
        internal SearchResultEntryCollection(IList<SearchResultEntry> entries)
            : base(entries)
        {
        }
    }

    public class SearchResultEntry
    {
        internal SearchResultEntry(SearchResultAttributeCollection attributes)
        {
            Attributes = attributes;
        }

        public SearchResultAttributeCollection Attributes { get; private set; }
    }

    public class SearchResultAttributeCollection
    {
        private readonly Dictionary<string, DirectoryAttribute> _attributes = new Dictionary<string, DirectoryAttribute>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The attribute of that name in any case, or null when the entry did not return it.
        /// </summary>
        public DirectoryAttribute this[string attributeName]
        {
            get
            {
                DirectoryAttribute attribute;
                return _attributes.TryGetValue(attributeName, out attribute) ? attribute : null;
            }
        }

        internal void Set(string name, DirectoryAttribute attribute)
        {
            _attributes[name] = attribute;
        }
    }

    public class DirectoryAttribute
    {
        private readonly List<byte[]> _values;

        internal DirectoryAttribute(List<byte[]> values)
        {
            _values = values;
        }

        public int Count
        {
            get { return _values.Count; }
        }

        /// <summary>
        /// A string when the value is valid UTF-8 text, else its bytes.
        /// </summary>
        public object this[int index]
        {
            get
            {
                string text;
                return LdifDirectory.TryText(_values[index], out text) ? (object) text : _values[index].Clone();
            }
        }

        /// <summary>
        /// Every value as byte[] or as string (UTF-8); any other type throws.
        /// </summary>
        public object[] GetValues(Type valuesType)
        {
            if (valuesType == typeof(byte[]))
            {
                return _values.Select(x => x.Clone()).ToArray();
            }
            if (valuesType == typeof(string))
            {
                return _values.Select(x => (object) Encoding.UTF8.GetString(x)).ToArray();
            }
            throw new ArgumentException("Values can be read as byte[] or string only", "valuesType");
        }
    }

    public abstract class DirectoryControl
    {
    }

    public class DirectoryControlCollection : Collection<DirectoryControl>
    {
    }

    public class PageResultRequestControl : DirectoryControl
    {
        public PageResultRequestControl(int pageSize)
        {
            PageSize = pageSize;
            Cookie = new byte[0];
        }

        internal int PageSize { get; private set; }

        public byte[] Cookie { get; set; }
    }

    public class PageResultResponseControl : DirectoryControl
    {
        internal PageResultResponseControl(byte[] cookie)
        {
            Cookie = cookie;
        }

        public byte[] Cookie { get; private set; }
    }

    /// <summary>
    /// Accepted and without effect: entries come only from the file, so there are no referrals to
    /// other domains to hold back.
    /// </summary>
    public class SearchOptionsControl : DirectoryControl
    {
        public SearchOptionsControl(SearchOption flags)
        {
        }
    }
}
