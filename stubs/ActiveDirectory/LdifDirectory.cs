// Stand-in for the Active Directory server behind System.DirectoryServices.Protocols and
// System.DirectoryServices.ActiveDirectory: a directory kept in an LDIF file and searched in memory.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Lanletec.Stubs.ActiveDirectory
{
    /// <summary>
    /// One entry of the directory file: its DN and its attributes, each a list of raw values.
    /// </summary>
    internal class LdifEntry
    {
        public LdifEntry(string dn)
        {
            Dn = dn;
            Key = LdifDirectory.NormalizeDn(dn);
            Attributes = new Dictionary<string, List<byte[]>>(StringComparer.OrdinalIgnoreCase);
        }

        public string Dn { get; private set; }

        /// <summary>
        /// The DN lower-cased without blanks around commas and equal signs, for comparisons.
        /// </summary>
        public string Key { get; private set; }

        public Dictionary<string, List<byte[]>> Attributes { get; private set; }

        public void Add(string name, byte[] value)
        {
            List<byte[]> values;
            if (!Attributes.TryGetValue(name, out values))
            {
                Attributes[name] = values = new List<byte[]>();
            }
            values.Add(value);
        }

        public List<byte[]> Values(string name)
        {
            List<byte[]> values;
            return Attributes.TryGetValue(name, out values) ? values : new List<byte[]>();
        }

        public IEnumerable<string> Strings(string name)
        {
            return Values(name).Select(x => Encoding.UTF8.GetString(x));
        }

        public string First(string name)
        {
            return Strings(name).FirstOrDefault();
        }

        public bool Is(string objectClass)
        {
            return Strings("objectClass").Any(x => x.Equals(objectClass, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// The directory read from the file named by the setting ActiveDirectoryFile (appSettings of the
    /// running program, else the environment variable of that name, else directory.ldif beside this
    /// assembly). Every connection bind and request reads the file and parses it again when its
    /// content changed.
    /// </summary>
    internal class LdifDirectory
    {
        public const string SettingName = "ActiveDirectoryFile";
        private const string BitAndRule = "1.2.840.113556.1.4.803";
        private const int ServerTrustAccount = 8192;
        private static readonly Encoding StrictUtf8 = new UTF8Encoding(false, true);
        private static readonly object Sync = new object();
        private static LdifDirectory _current;
        private readonly string _text;
        private readonly List<string> _namingContexts;

        private LdifDirectory(string text, List<LdifEntry> entries)
        {
            _text = text;
            RootDse = entries.FirstOrDefault(x => x.Key.Length == 0) ?? new LdifEntry("");
            Entries = entries.Where(x => x.Key.Length != 0).ToList();
            Domains = Entries.Where(x => x.Is("domainDNS")).ToList();
            _namingContexts = Domains.Select(x => x.Key).ToList();
            var configuration = RootDse.First("configurationNamingContext");
            if (configuration != null)
            {
                _namingContexts.Add(NormalizeDn(configuration));
            }
        }

        public LdifEntry RootDse { get; private set; }

        public List<LdifEntry> Entries { get; private set; }

        public List<LdifEntry> Domains { get; private set; }

        /// <summary>
        /// The domain named by the RootDSE's rootDomainNamingContext, else the first domain.
        /// </summary>
        public LdifEntry RootDomain
        {
            get
            {
                var root = NormalizeDn(RootDse.First("rootDomainNamingContext"));
                return Domains.FirstOrDefault(x => x.Key == root) ?? Domains.FirstOrDefault();
            }
        }

        public static LdifDirectory Load()
        {
            // The file is small: reading it each time is what lets a test switch or rewrite it.
            var text = File.ReadAllText(FilePath());
            lock (Sync)
            {
                if (_current == null || _current._text != text)
                {
                    _current = new LdifDirectory(text, Parse(text.Replace("\r", "").Split('\n')));
                }
                return _current;
            }
        }

        private static string FilePath()
        {
            var path = ConfigurationManager.AppSettings[SettingName];
            if (string.IsNullOrEmpty(path))
            {
                path = Environment.GetEnvironmentVariable(SettingName);
            }
            if (string.IsNullOrEmpty(path))
            {
                // CodeBase, not Location: a shadow-copied assembly still finds the file it shipped with.
                var assembly = new Uri(typeof(LdifDirectory).Assembly.CodeBase).LocalPath;
                return Path.Combine(Path.GetDirectoryName(assembly), "directory.ldif");
            }
            // A relative path is taken from the running program's folder.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path);
        }

        private static List<LdifEntry> Parse(string[] fileLines)
        {
            // Continuation lines (leading space) are joined first, so folded comments and values
            // come out whole.
            var lines = new List<string>();
            foreach (var line in fileLines)
            {
                if (line.StartsWith(" ") && lines.Count > 0)
                {
                    lines[lines.Count - 1] += line.Substring(1);
                }
                else
                {
                    lines.Add(line);
                }
            }
            var entries = new List<LdifEntry>();
            LdifEntry entry = null;
            foreach (var line in lines)
            {
                if (line.Trim().Length == 0)
                {
                    entry = null;
                    continue;
                }
                if (line.StartsWith("#"))
                {
                    continue;
                }
                var colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    throw new FormatException("Bad line in the directory file: " + line);
                }
                var name = line.Substring(0, colon);
                var base64 = colon + 1 < line.Length && line[colon + 1] == ':';
                var text = line.Substring(colon + (base64 ? 2 : 1)).Trim(' ');
                var value = base64 ? Convert.FromBase64String(text) : Encoding.UTF8.GetBytes(text);
                if (entry != null)
                {
                    entry.Add(name, value);
                }
                else if (name.Equals("dn", StringComparison.OrdinalIgnoreCase))
                {
                    entry = new LdifEntry(Encoding.UTF8.GetString(value));
                    entries.Add(entry);
                }
                else if (!name.Equals("version", StringComparison.OrdinalIgnoreCase))
                {
                    throw new FormatException("An entry of the directory file must start with dn: " + line);
                }
            }
            // Like a directory server, every entry carries its DN and the attribute its RDN names.
            foreach (var item in entries.Where(x => x.Key.Length != 0))
            {
                if (!item.Attributes.ContainsKey("distinguishedName"))
                {
                    item.Add("distinguishedName", Encoding.UTF8.GetBytes(item.Dn));
                }
                var rdn = SplitDn(item.Dn)[0].Split(new[] { '=' }, 2);
                if (rdn.Length == 2 && !item.Attributes.ContainsKey(rdn[0].Trim()))
                {
                    item.Add(rdn[0].Trim(), Encoding.UTF8.GetBytes(rdn[1].Trim()));
                }
            }
            return entries;
        }

        /// <summary>
        /// Entries within the scope of the base that pass the filter, carrying the asked attributes.
        /// A null or empty base searches every entry (global catalog), except that an empty base
        /// with Base scope reads the RootDSE. <paramref name="domainKey"/> is the bound server's
        /// domain, which the RootDSE names as defaultNamingContext.
        /// </summary>
        public List<SearchResultEntry> Search(string baseDn, string filter, SearchScope scope, string[] attributes, string domainKey)
        {
            var text = filter.Trim();
            if (!text.StartsWith("("))
            {
                text = "(" + text + ")";
            }
            var position = 0;
            var match = ParseFilter(text, ref position);
            if (position != text.Length)
            {
                throw BadFilter(filter);
            }
            IEnumerable<LdifEntry> candidates;
            if (string.IsNullOrEmpty(baseDn) && scope == SearchScope.Base)
            {
                candidates = new[] { RootDseFor(domainKey) };
            }
            else if (string.IsNullOrEmpty(baseDn))
            {
                candidates = Entries;
            }
            else
            {
                // A search stays inside the naming context (domain or configuration) of its base.
                var key = NormalizeDn(baseDn);
                var context = LongestSuffix(key, _namingContexts);
                candidates = Entries.Where(x => InScope(x.Key, key, scope) && LongestSuffix(x.Key, _namingContexts) == context);
            }
            return candidates.Where(match).Select(x => ToResult(x, attributes)).ToList();
        }

        private LdifEntry RootDseFor(string domainKey)
        {
            var domain = Domains.FirstOrDefault(x => x.Key == domainKey);
            if (domain == null)
            {
                return RootDse;
            }
            var copy = new LdifEntry("");
            foreach (var attribute in RootDse.Attributes)
            {
                copy.Attributes[attribute.Key] = attribute.Value;
            }
            copy.Attributes["defaultNamingContext"] = new List<byte[]> { Encoding.UTF8.GetBytes(domain.Dn) };
            return copy;
        }

        private SearchResultEntry ToResult(LdifEntry entry, string[] attributes)
        {
            // No attribute list (or "*") asks for all of them.
            var names = attributes == null || attributes.Length == 0 || attributes.Contains("*")
                ? entry.Attributes.Keys.ToArray()
                : attributes;
            var result = new SearchResultAttributeCollection();
            foreach (var name in names)
            {
                var values = entry.Values(name);
                if (values.Count > 0)
                {
                    result.Set(name, new DirectoryAttribute(values));
                }
            }
            return new SearchResultEntry(result);
        }

        /// <summary>
        /// The domain a server name belongs to (a DC's dNSHostName or a domain's DNS name, which
        /// stands for any of its DCs), or null when the directory has no such server.
        /// </summary>
        public string FindServerDomain(string server)
        {
            var dc = Entries.FirstOrDefault(x => IsDomainController(x) && string.Equals(x.First("dNSHostName"), server, StringComparison.OrdinalIgnoreCase));
            if (dc != null)
            {
                return LongestSuffix(dc.Key, Domains.Select(x => x.Key));
            }
            var domain = Domains.FirstOrDefault(x => string.Equals(DomainName(x.Dn), server, StringComparison.OrdinalIgnoreCase));
            return domain == null ? null : domain.Key;
        }

        /// <summary>
        /// The domain controllers (computers with SERVER_TRUST_ACCOUNT) of the domain, in file order.
        /// </summary>
        public IEnumerable<LdifEntry> DomainControllers(LdifEntry domain)
        {
            return Entries.Where(x => IsDomainController(x) && LongestSuffix(x.Key, Domains.Select(d => d.Key)) == domain.Key);
        }

        private static bool IsDomainController(LdifEntry entry)
        {
            long flags;
            return entry.Is("computer") && long.TryParse(entry.First("userAccountControl"), out flags) && (flags & ServerTrustAccount) != 0;
        }

        /// <summary>
        /// DC=lanletec,DC=test gives lanletec.test.
        /// </summary>
        public static string DomainName(string dn)
        {
            return string.Join(".", SplitDn(dn).Select(x => x.Split(new[] { '=' }, 2))
                .Where(x => x.Length == 2 && x[0].Trim().Equals("dc", StringComparison.OrdinalIgnoreCase))
                .Select(x => x[1].Trim()));
        }

        public static string NormalizeDn(string dn)
        {
            if (dn == null)
            {
                return null;
            }
            return string.Join(",", SplitDn(dn).Select(x => string.Join("=", x.Split(new[] { '=' }, 2).Select(p => p.Trim().ToLowerInvariant()))));
        }

        private static string[] SplitDn(string dn)
        {
            return Regex.Split(dn, @"(?<!\\),");
        }

        private static bool InScope(string key, string baseKey, SearchScope scope)
        {
            switch (scope)
            {
                case SearchScope.Base:
                    return key == baseKey;
                case SearchScope.OneLevel:
                    return string.Join(",", SplitDn(key).Skip(1)) == baseKey;
                default:
                    return key == baseKey || key.EndsWith("," + baseKey);
            }
        }

        private static string LongestSuffix(string key, IEnumerable<string> candidates)
        {
            return candidates.Where(x => key == x || key.EndsWith("," + x)).OrderByDescending(x => x.Length).FirstOrDefault();
        }

        /// <summary>
        /// Parses one parenthesized filter (RFC 4515) at <paramref name="i"/> into a test on entries.
        /// </summary>
        private static Func<LdifEntry, bool> ParseFilter(string text, ref int i)
        {
            if (i + 1 >= text.Length || text[i] != '(')
            {
                throw BadFilter(text);
            }
            i++;
            Func<LdifEntry, bool> result;
            var kind = text[i];
            if (kind == '&' || kind == '|' || kind == '!')
            {
                i++;
                var parts = new List<Func<LdifEntry, bool>>();
                while (i < text.Length && text[i] == '(')
                {
                    parts.Add(ParseFilter(text, ref i));
                }
                if (kind == '!' && parts.Count != 1)
                {
                    throw BadFilter(text);
                }
                if (kind == '&')
                {
                    result = e => parts.All(p => p(e));
                }
                else if (kind == '|')
                {
                    result = e => parts.Any(p => p(e));
                }
                else
                {
                    result = e => !parts[0](e);
                }
            }
            else
            {
                var end = text.IndexOf(')', i);
                if (end < 0)
                {
                    throw BadFilter(text);
                }
                result = ParseItem(text.Substring(i, end - i));
                i = end;
            }
            if (i >= text.Length || text[i] != ')')
            {
                throw BadFilter(text);
            }
            i++;
            return result;
        }

        /// <summary>
        /// attr=value (equality, case-insensitive for text), attr=* (presence), attr&gt;=value and
        /// attr&lt;=value (numeric when both sides are numbers), attr:1.2.840.113556.1.4.803:=mask.
        /// </summary>
        private static Func<LdifEntry, bool> ParseItem(string item)
        {
            var equals = item.IndexOf('=');
            // A value holds ( only escaped as \28 (RFC 4515).
            if (equals <= 0 || item.IndexOf('(') >= 0)
            {
                throw BadFilter(item);
            }
            var op = item[equals - 1];
            var attribute = item.Substring(0, ">:<".IndexOf(op) >= 0 ? equals - 1 : equals);
            var value = item.Substring(equals + 1);
            if (op == ':')
            {
                var parts = attribute.Split(':');
                long mask;
                if (parts.Length != 2 || parts[1] != BitAndRule || !long.TryParse(value, out mask))
                {
                    throw BadFilter(item);
                }
                return e => e.Strings(parts[0]).Any(x =>
                {
                    long flags;
                    return long.TryParse(x, out flags) && (flags & mask) == mask;
                });
            }
            if (op == '>' || op == '<')
            {
                var bound = Encoding.UTF8.GetString(Unescape(value));
                var sign = op == '>' ? 1 : -1;
                return e => e.Strings(attribute).Any(x => sign * Compare(x, bound) >= 0);
            }
            if (value == "*")
            {
                // Every entry has an objectClass, the RootDSE included.
                return e => attribute.Equals("objectClass", StringComparison.OrdinalIgnoreCase) || e.Values(attribute).Count > 0;
            }
            var wanted = Unescape(value);
            if (attribute.Equals("objectCategory", StringComparison.OrdinalIgnoreCase) && !value.Contains("="))
            {
                // As AD does, a short name such as person matches the category's DN CN=Person,...
                var name = Encoding.UTF8.GetString(wanted);
                return e => e.Strings(attribute).Any(x => string.Equals(SplitDn(x)[0].Split(new[] { '=' }, 2).Last().Trim(), name, StringComparison.OrdinalIgnoreCase));
            }
            return e => e.Values(attribute).Any(x => SameValue(x, wanted));
        }

        private static int Compare(string left, string right)
        {
            long a, b;
            if (long.TryParse(left, out a) && long.TryParse(right, out b))
            {
                return a.CompareTo(b);
            }
            return string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
        }

        private static bool SameValue(byte[] stored, byte[] wanted)
        {
            string a, b;
            return stored.SequenceEqual(wanted)
                || TryText(stored, out a) && TryText(wanted, out b) && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Decodes a filter value: \xx is the octet xx (so \2a, \28, \29, \5c, \00 and whole
        /// octet strings such as a SID), everything else is UTF-8 text.
        /// </summary>
        private static byte[] Unescape(string value)
        {
            var bytes = new List<byte>();
            for (var i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 2 < value.Length)
                {
                    bytes.Add(Convert.ToByte(value.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    var length = char.IsHighSurrogate(value[i]) && i + 1 < value.Length ? 2 : 1;
                    bytes.AddRange(Encoding.UTF8.GetBytes(value.Substring(i, length)));
                    i += length - 1;
                }
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// True with the text when the value is valid UTF-8; binary values such as SIDs often are not.
        /// </summary>
        public static bool TryText(byte[] value, out string text)
        {
            try
            {
                text = StrictUtf8.GetString(value);
                return true;
            }
            catch (ArgumentException)
            {
                text = null;
                return false;
            }
        }

        private static LdapException BadFilter(string filter)
        {
            return new LdapException(87, "The search filter is invalid: " + filter);
        }
    }
}
