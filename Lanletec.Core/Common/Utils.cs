using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Reflection;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using NLog;

namespace Lanletec.Core.Common
{
    /// <summary>
    /// Helpers shared by the server and the console: account and computer names, configuration
    /// sections, property copies and small collection extensions.
    /// </summary>
    public static class Utils
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// userAccountControl flag of a domain controller's computer account.
        /// </summary>
        private const int ServerTrustAccount = 0x2000;

        private static readonly JsonSerializerSettings CloneSettings = new JsonSerializerSettings
        {
            TypeNameHandling = TypeNameHandling.All,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore
        };

        /// <summary>
        /// The first line written to the log at start: product assembly, version and host.
        /// </summary>
        public static string GetLoggerHeader()
        {
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return string.Format("==== {0} {1} on '{2}' ====", assembly.GetName().Name, assembly.GetName().Version, Environment.MachineName);
        }

        public static SecureString ToSecureString(string value)
        {
            var result = new SecureString();
            if (value != null)
            {
                foreach (var c in value)
                {
                    result.AppendChar(c);
                }
            }
            result.MakeReadOnly();
            return result;
        }

        /// <summary>
        /// Returns the section as T. A section read through a Configuration object comes back as
        /// an AppSettingsSection, whose settings fill the collection, or, for a section of a
        /// legacy handler, as a plain section whose raw XML that handler reads.
        /// </summary>
        public static T GetAs<T>(object section) where T : class
        {
            var configurationSection = section as ConfigurationSection;
            if (configurationSection == null || typeof(T) != typeof(NameValueCollection))
            {
                return section as T;
            }
            var result = new NameValueCollection();
            var appSettings = section as AppSettingsSection;
            if (appSettings != null)
            {
                foreach (KeyValueConfigurationElement setting in appSettings.Settings)
                {
                    result[setting.Key] = setting.Value;
                }
                return result as T;
            }
            var xml = configurationSection.SectionInformation.GetRawXml();
            if (string.IsNullOrEmpty(xml))
            {
                return result as T;
            }
            var document = new XmlDocument();
            document.LoadXml(xml);
            return new NameValueSectionHandler().Create(null, null, document.DocumentElement) as T;
        }

        public static bool IsUpn(string name)
        {
            return !string.IsNullOrEmpty(name) && name.IndexOf('@') > 0 && name.IndexOf('\\') < 0;
        }

        public static byte[] ToByteArray(this SecurityIdentifier sid)
        {
            var bytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(bytes, 0);
            return bytes;
        }

        /// <summary>
        /// Writes bytes as an LDAP filter octet string, e.g. \01\05\00.
        /// </summary>
        public static string ToOctetString(byte[] bytes)
        {
            var builder = new StringBuilder();
            foreach (var b in bytes)
            {
                builder.AppendFormat("\\{0:x2}", b);
            }
            return builder.ToString();
        }

        /// <summary>
        /// The DNS domain of a distinguished name from its DC= parts: CN=a,DC=corp,DC=com gives
        /// corp.com.
        /// </summary>
        public static string GetDomainFromDn(string dn)
        {
            if (string.IsNullOrEmpty(dn))
            {
                return dn;
            }
            var parts = dn.Split(',')
                .Select(x => x.Trim())
                .Where(x => x.StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                .Select(x => x.Substring(3));
            return string.Join(".", parts).ToLower();
        }

        /// <summary>
        /// Copies every public property of source to the writable property of target with the same
        /// name and an assignable type.
        /// </summary>
        public static void Update(this object source, object target)
        {
            var targetProperties = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            foreach (var sourceProperty in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!sourceProperty.CanRead || sourceProperty.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                var targetProperty = targetProperties.FirstOrDefault(x => x.Name == sourceProperty.Name);
                if (targetProperty == null || targetProperty.GetSetMethod() == null
                    || !targetProperty.PropertyType.IsAssignableFrom(sourceProperty.PropertyType))
                {
                    continue;
                }
                targetProperty.SetValue(target, sourceProperty.GetValue(source, null), null);
            }
        }

        public static bool IsDc(int userAccountControl)
        {
            return (userAccountControl & ServerTrustAccount) != 0;
        }

        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            // A copy is walked, so the action may change the source collection.
            foreach (var item in items.ToList())
            {
                action(item);
            }
        }

        public static string GetAssemblyLocation()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// The account part of DOMAIN\name or name@domain; a plain name is returned as it is.
        /// </summary>
        public static string GetAccountName(this string account)
        {
            if (string.IsNullOrEmpty(account))
            {
                return account;
            }
            var slash = account.IndexOf('\\');
            if (slash >= 0)
            {
                return account.Substring(slash + 1);
            }
            var at = account.IndexOf('@');
            return at >= 0 ? account.Substring(0, at) : account;
        }

        /// <summary>
        /// The domain part of DOMAIN\name or name@domain; null for a plain name.
        /// </summary>
        public static string GetAccountDomain(this string account)
        {
            if (string.IsNullOrEmpty(account))
            {
                return null;
            }
            var slash = account.IndexOf('\\');
            if (slash >= 0)
            {
                return account.Substring(0, slash);
            }
            var at = account.IndexOf('@');
            return at >= 0 ? account.Substring(at + 1) : null;
        }

        /// <summary>
        /// A NetBIOS domain name has no dots and at most 15 characters.
        /// </summary>
        public static bool IsNetbiosDomainName(string domain)
        {
            return !string.IsNullOrEmpty(domain) && !domain.Contains(".") && domain.Length <= 15;
        }

        /// <summary>
        /// Computer accounts end with '$'.
        /// </summary>
        public static bool IsComputerAccount(this string accountName)
        {
            return !string.IsNullOrEmpty(accountName) && accountName.EndsWith("$");
        }

        /// <summary>
        /// Business hours are 8:00 to 18:00 local time, Monday to Friday; the time given is UTC.
        /// </summary>
        public static bool IsNonBuisenessHours(this DateTime time)
        {
            var local = time.Kind == DateTimeKind.Local ? time : DateTime.SpecifyKind(time, DateTimeKind.Utc).ToLocalTime();
            return local.DayOfWeek == DayOfWeek.Saturday || local.DayOfWeek == DayOfWeek.Sunday
                   || local.Hour < 8 || local.Hour >= 18;
        }

        /// <summary>
        /// Drops the IPv6 prefix that maps an IPv4 address (::ffff:10.0.0.1 gives 10.0.0.1).
        /// </summary>
        public static string CleanComputerIp(string ip)
        {
            if (string.IsNullOrEmpty(ip))
            {
                return ip;
            }
            const string mappedPrefix = "::ffff:";
            return ip.StartsWith(mappedPrefix, StringComparison.OrdinalIgnoreCase) ? ip.Substring(mappedPrefix.Length) : ip;
        }

        /// <summary>
        /// The addresses a computer gives for itself: 127.0.0.1 and ::1.
        /// </summary>
        public static bool IsLocalHostIp(string ip)
        {
            var cleaned = CleanComputerIp(ip);
            return cleaned == "127.0.0.1" || cleaned == "::1";
        }

        /// <summary>
        /// The computer of a service ticket's service name: host/ws1.corp.com gives ws1.corp.com,
        /// WS1$ gives WS1.
        /// </summary>
        public static string GetComputerNameFromServiceName(string serviceName)
        {
            if (string.IsNullOrEmpty(serviceName))
            {
                return serviceName;
            }
            var name = serviceName;
            var slash = name.IndexOf('/');
            if (slash >= 0)
            {
                name = name.Substring(slash + 1);
                var port = name.IndexOfAny(new[] { ':', '/' });
                if (port >= 0)
                {
                    name = name.Substring(0, port);
                }
            }
            return name.TrimEnd('$');
        }

        /// <summary>
        /// The first label of a DNS name: ws1.corp.com gives ws1; an IP address is kept whole.
        /// </summary>
        public static string GetShortComputerName(string name)
        {
            IPAddress address;
            if (string.IsNullOrEmpty(name) || IPAddress.TryParse(name, out address))
            {
                return name;
            }
            var dot = name.IndexOf('.');
            return dot > 0 ? name.Substring(0, dot) : name;
        }

        /// <summary>
        /// True when path is the folder itself or lies below it, compared case-insensitively.
        /// </summary>
        public static bool CheckPathContainsFolder(string path, string folder)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(folder))
            {
                return false;
            }
            var trimmedFolder = folder.TrimEnd('\\', '/');
            return path.Equals(trimmedFolder, StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith(trimmedFolder + "\\", StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith(trimmedFolder + "/", StringComparison.OrdinalIgnoreCase);
        }

        public static bool Contains(this string source, string value, StringComparison comparison)
        {
            return source != null && value != null && source.IndexOf(value, comparison) >= 0;
        }

        /// <summary>
        /// A copy of the whole object graph that keeps each object's runtime type.
        /// </summary>
        public static T DeepClone<T>(this T source)
        {
            var json = JsonConvert.SerializeObject(source, typeof(T), CloneSettings);
            return (T)JsonConvert.DeserializeObject(json, typeof(T), CloneSettings);
        }

        public static T LogElapsedTime<T>(this string label, Func<T> action)
        {
            var watch = Stopwatch.StartNew();
            try
            {
                return action();
            }
            finally
            {
                Logger.Debug("{0} took {1}", label, watch.Elapsed);
            }
        }

        /// <summary>
        /// The messages of an exception and its inner exceptions, one per line.
        /// </summary>
        public static string GetAllMessages(this Exception exception)
        {
            var messages = new List<string>();
            for (var current = exception; current != null; current = current.InnerException)
            {
                var aggregate = current as AggregateException;
                if (aggregate != null)
                {
                    messages.AddRange(aggregate.InnerExceptions.Select(x => x.GetAllMessages()));
                    break;
                }
                messages.Add(current.Message);
            }
            return string.Join(Environment.NewLine, messages);
        }

        // The console's helpers.

        /// <summary>
        /// True for a UNC path, e.g. \\server\share\folder.
        /// </summary>
        public static bool IsUnc(string path)
        {
            return !string.IsNullOrEmpty(path) && path.StartsWith(@"\\") && path.Length > 2;
        }

        public static string GetLocalHostName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// The host of a UNC path: \\ws1.corp.com\share\a gives ws1.corp.com.
        /// </summary>
        public static string GetHostFromUnc(string path)
        {
            return path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();
        }

        /// <summary>
        /// The host of a UNC path without its domain: \\ws1.corp.com\share gives ws1.
        /// </summary>
        public static string GetShortHostFromUnc(string path)
        {
            return GetShortComputerName(GetHostFromUnc(path));
        }

        /// <summary>
        /// Text as a value of the type: an enum by its name (ignoring case), anything else through
        /// System.Convert with the invariant culture.
        /// </summary>
        public static object Convert(Type type, string value)
        {
            return type.IsEnum
                ? Enum.Parse(type, value, true)
                : System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The name of the member the expression reads: () => item.Type gives "Type".
        /// </summary>
        public static string GetName<T>(Expression<Func<T>> member)
        {
            return ((MemberExpression)member.Body).Member.Name;
        }

        /// <summary>
        /// Stored audit rights (FsObject.AuditRights) as the file system rights they hold.
        /// </summary>
        public static FileSystemRights ConvertToRights(this int rights)
        {
            return (FileSystemRights)rights;
        }
    }
}
