/*
 * Tests AdManager and PrincipalsManager against an LDIF file built per test. The constructor
 * points the process-wide ActiveDirectoryFile variable at a unique temp file and writes it, and
 * Dispose clears the variable and deletes the file. xUnit builds a new instance for each test, so
 * every test starts from the same content, and the lockout test may rewrite it through Write. The
 * file holds the domain root, a crossRef giving the NetBIOS name, three computers, three users and
 * one group with SID history.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using Lanletec.Core.Internal.AD;
using Xunit;

namespace Lanletec.Core.Tests
{
    /// <summary>
    /// AdManager and PrincipalsManager over the directory stand-in, pointed at a directory file of
    /// the test's own: the domain example.org (NetBIOS EXAMPLE) with two domain controllers.
    /// </summary>
    public class AdManagerTests : IDisposable
    {
        private const string Domain = "DC=example,DC=org";
        private readonly string _file = Path.Combine(Path.GetTempPath(), "lanletec-ad-" + Guid.NewGuid().ToString("N") + ".ldif");

        public AdManagerTests()
        {
            Environment.SetEnvironmentVariable("ActiveDirectoryFile", _file);
            // A lockout lasts 30 minutes.
            Write("-18000000000");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ActiveDirectoryFile", null);
            File.Delete(_file);
        }

        /// <summary>
        /// Domain SID string with the given RID appended.
        /// </summary>
        private static string Sid(int rid) => "S-1-5-21-10-20-30-" + rid;

        private static string Entry(string dn, params string[] lines) => "dn: " + dn + "\n" + string.Join("\n", lines) + "\n\n";

        /// <summary>
        /// Binary SID as Base64, the form that an LDIF attribute written with a double colon
        /// carries.
        /// </summary>
        private static string SidValue(int rid)
        {
            var sid = new SecurityIdentifier(Sid(rid));
            var bytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(bytes, 0);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Appends the domain to dn and adds class, category and SID ahead of the extra lines.
        /// </summary>
        private static string Principal(string dn, string objectClass, string category, int rid, params string[] lines) =>
            Entry(dn + "," + Domain, new[] { "objectClass: " + objectClass, "objectCategory: CN=" + category + ",CN=Schema,CN=Configuration," + Domain,
                "objectSid:: " + SidValue(rid) }.Concat(lines).ToArray());

        /// <summary>
        /// The account name is the common name with a trailing $.
        /// </summary>
        private static string Computer(string cn, string host, int userAccountControl, int rid) =>
            Principal("CN=" + cn + ",CN=Computers", "computer", "Computer", rid, "sAMAccountName: " + cn + "$", "dNSHostName: " + host, "userAccountControl: " + userAccountControl);

        private static string User(string name, int rid, params string[] lines) =>
            Principal("CN=" + name + ",CN=Users", "user", "Person", rid, new[] { "sAMAccountName: " + name, "userAccountControl: 512" }.Concat(lines).ToArray());

        /// <summary>
        /// lockoutTime as a UTC file time the given span before now.
        /// </summary>
        private static string LockedSince(TimeSpan ago) => "lockoutTime: " + DateTime.UtcNow.Subtract(ago).ToFileTimeUtc();

        /// <summary>
        /// Rewrites the whole file, so each call yields the same entries except for
        /// lockoutDuration.
        /// </summary>
        private void Write(string lockoutDuration)
        {
            File.WriteAllText(_file, Entry("", "defaultNamingContext: " + Domain, "configurationNamingContext: CN=Configuration," + Domain)
                + Entry(Domain, "objectClass: domainDNS", "lockoutDuration: " + lockoutDuration)
                + Entry("CN=EXAMPLE,CN=Partitions,CN=Configuration," + Domain, "objectClass: crossRef", "nCName: " + Domain, "nETBIOSName: EXAMPLE")
                + Computer("DCA", "dca.example.org", 532480, 1000)
                + Computer("DCB", "dcb.example.org", 8192, 1001)
                + Computer("LAB(1)", "lab1.example.org", 4096, 1002)
                // 134090640000000000 is 2025-12-01 12:00 UTC.
                + User("erin", 2001, "displayName: Erin Quinn", "userPrincipalName: erin@example.org", "whenChanged: 20261201153000.0Z",
                    "pwdLastSet: 134090640000000000", LockedSince(TimeSpan.FromMinutes(10)))
                + User("frank", 2002, "pwdLastSet: 0", LockedSince(TimeSpan.FromHours(2)))
                + User("hank", 2003, "lockoutTime: 0")
                + Principal("CN=Staff,CN=Users", "group", "Group", 3001, "sAMAccountName: Staff", "sidHistory:: " + SidValue(4001), "sidHistory:: " + SidValue(4002)));
        }

        [Fact]
        public void PrincipalsManagerResolvesTheDirectorysComputersUsersGroupsAndDomains()
        {
            var principals = new PrincipalsManager(new AdManager(null), new DnsManager());

            // A short name resolves to the computer's DNS host name; an unknown one gives null.
            Assert.Equal("dcb.example.org", principals.GetComputerByName("dcb").Name);
            Assert.Null(principals.GetComputerByName("ws9"));
            Assert.Equal("Erin Quinn", principals.GetUserByName("erin@example.org").DisplayName);
            Assert.Equal("frank", principals.GetUserBySid(new SecurityIdentifier(Sid(2002))).Name);
            Assert.Equal(Sid(3001), principals.GetGroupByFilter("(sAMAccountName=Staff)").Sid);
            // The NetBIOS name maps to the DNS name held with it in the crossRef entry.
            Assert.Equal("example.org", principals.GetDnsDomainNameByNetbios("EXAMPLE"));
        }

        [Fact]
        public void EntriesBecomeUsersAndGroupsWithTheirSidsTimesAndFallbacks()
        {
            IAdManager manager = new AdManager(null);
            var users = manager.GetUsersByFilter("(objectClass=user)", new[] { "whenChanged", "pwdLastSet" }, SearchMethod.Domain).ToDictionary(x => x.Name);
            var staff = manager.GetGroupsByFilter("(objectClass=group)", new[] { "sidHistory" }, SearchMethod.Domain).Single();

            // SidsAll lists the group's own SID first, then its sidHistory values in file order.
            Assert.Equal(new[] { Sid(3001), Sid(4001), Sid(4002) }, staff.SidsAll);
            var erin = users["erin"];
            Assert.Equal(Sid(2001), erin.Sid);
            Assert.Equal("example.org", erin.Domain);
            // whenChanged is parsed from its generalized time form and pwdLastSet from its file
            // time.
            Assert.Equal(new DateTime(2026, 12, 1, 15, 30, 0), erin.WhenChanged);
            Assert.Equal(new DateTime(2025, 12, 1, 12, 0, 0), erin.PasswordLastChanged);
            // pwdLastSet 0 (must change at next logon) gives no date; no displayName gives the account name.
            Assert.Equal(default(DateTime), users["frank"].PasswordLastChanged);
            Assert.Equal("frank", users["frank"].DisplayName);
        }

        [Fact]
        public void DcSearchGivesAnObjectSeenOnBothDcsOnce()
        {
            IAdManager manager = new AdManager(null);
            // In a per-DC search, each user entry can be found through both DCA and DCB, yet each
            // appears only once.
            var users = manager.GetUsersByFilter("(objectClass=user)", null, SearchMethod.Dc);

            Assert.Equal(new[] { "erin", "frank", "hank" }, users.Select(x => x.Name).OrderBy(x => x));
            Assert.Equal(Sid(2001), manager.GetUserByName("erin", SearchMethod.Dc).Sid);
            Assert.Equal("frank", manager.GetUserBySid(new SecurityIdentifier(Sid(2002)), SearchMethod.Dc).Name);
            Assert.Equal("hank", manager.GetUserByDn("CN=hank,CN=Users," + Domain, SearchMethod.Dc).Name);
        }

        [Fact]
        public void LockedUsersAreThoseLockedWithinTheLockoutDuration()
        {
            // erin was locked 10 minutes ago, within the 30-minute duration. frank's 2 hours are
            // past it, and hank's lockoutTime of 0 is no lock.
            Assert.Equal(new[] { "erin" }, new AdManager(null).GetLockedUsers().Select(x => x.Name));

            // Locked until an administrator unlocks them.
            Write("-9223372036854775808");
            // long.MinValue as the duration brings frank in, while hank's 0 still counts as
            // unlocked.
            Assert.Equal(new[] { "erin", "frank" }, new AdManager(null).GetLockedUsers().Select(x => x.Name).OrderBy(x => x));
        }

        [Fact]
        public void DomainControllersAreToldByTheServerTrustFlag()
        {
            IAdManager manager = new AdManager(null);

            // 532480 and 8192 both include the 8192 bit and 4096 does not, and only the first two
            // count as DCs.
            Assert.True(Common.Utils.IsDc(manager.GetComputerByName("dca.example.org").UserAccountControl));
            Assert.True(Common.Utils.IsDc(manager.GetComputerByName("dcb.example.org").UserAccountControl));
            Assert.False(Common.Utils.IsDc(manager.GetComputerByName("lab1.example.org").UserAccountControl));
        }

        [Fact]
        public void NamesWithFilterCharactersAreSearchedLiterally()
        {
            IAdManager manager = new AdManager(null);

            // The parentheses are escaped in the filter, so LAB(1) finds its entry. An asterisk is
            // matched literally rather than as a wildcard, so it finds nothing.
            Assert.Equal("lab1.example.org", manager.GetComputerByName("LAB(1)").Name);
            Assert.Null(manager.GetComputerByName("*"));
            Assert.Null(manager.GetUserByName("*"));
        }
    }
}
