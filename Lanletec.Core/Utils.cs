/*
 * Converts LDAP SearchResultEntry results into Group, User and Computer objects. Each To method
 * first runs AddCommonProperties to fill the SID, distinguished name, domain, account name and
 * change time. It then reads its own attributes through private helpers that give empty or default
 * values when an attribute is absent. Binary SIDs become string form through SecurityIdentifier,
 * and file-time integers become UTC DateTime values.
 */
using System;
using System.DirectoryServices;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Security.Principal;
using Lanletec.Core.Common;
using Lanletec.Core.Interchange.AD;
using Group = Lanletec.Core.Interchange.AD.Group;

namespace Lanletec.Core
{
    public static class Utils
    {
        /// <summary>
        /// Adds properties definitely defined on all AD objects such as Domain, Logon Name and searchResult.dn.
        /// </summary>
        /// <param name="searchResult">The search result.</param>
        public static AdObjectBase AddCommonProperties(this AdObjectBase adObject, SearchResultEntry searchResult)
        {
            // The code treats an absent attribute as null, so optional attributes are checked
            // before use.
            var sidAttribute = searchResult.Attributes["objectsid"];
            if (sidAttribute != null)
            {
                // Only the first value is used, read as raw bytes starting at offset 0.
                adObject.Sid = new SecurityIdentifier((byte[]) sidAttribute.GetValues(typeof (byte[]))[0], 0).ToString();
            }
			
            // There is no null check here, so an entry without distinguishedName throws.
            adObject.DistinguishedName = searchResult.Attributes["distinguishedName"][0].ToString();            
            adObject.Domain = Common.Utils.GetDomainFromDn(adObject.DistinguishedName);
            
            var identityAttribute = searchResult.Attributes["sAMAccountName"];
            if (identityAttribute != null)
            {
				adObject.Name = identityAttribute[0].ToString();
            }

			// whenChanged is optional, but when present it must match the format that
			// ParseLdapTime expects.
			var whenChanged = GetStringValueSafe(searchResult.Attributes["whenChanged"]);
			if (!string.IsNullOrEmpty(whenChanged)) {
				adObject.WhenChanged = ParseLdapTime(whenChanged);
			}

            return adObject;
        }

		/// <summary>
		/// Translates <see cref="SearchResultEntry"/> to <see cref="Group"/>
		/// </summary>
        public static Group ToGroup(this SearchResultEntry search)
        {
            // The cast holds because AddCommonProperties returns the same instance it was given.
            var group = (Group) new Group().AddCommonProperties(search);
            
            group.ManagedBy = GetStringValueSafe(search.Attributes["managedby"]); //managedBy is a DistinguishedName
            
            var members = new List<string>();
			var member = search.Attributes["member"];
            if (member != null)
            {                
                // Copies every member value as a string; when the attribute is absent, Member is
                // an empty list.
                for (int i = 0, count = search.Attributes["member"].Count; i < count; i++)
                {
                    members.Add(search.Attributes["member"][i].ToString());
                }
            }
            group.Member = members;

            group.SidHistory = GetSids(search.Attributes["sidHistory"]);
            return group;
        }

        /// <summary>
        /// Translates <see cref="SearchResultEntry"/> to <see cref="User"/>
        /// </summary>
        public static User ToUser(this SearchResultEntry search)
        {
            var user = (User) new User().AddCommonProperties(search);

            var displayName = GetStringValueSafe(search.Attributes["displayName"]);            
            user.UserPrincipalName = GetStringValueSafe(search.Attributes["userPrincipalName"]);
			// Falls back to the sAMAccountName when displayName is missing or has no values.
			user.DisplayName = displayName ?? user.Name;
			
            var pwdLastSetCollection = search.Attributes["pwdLastSet"];
            if (pwdLastSetCollection != null)
            {
                var pwdLastSet = Convert.ToInt64(pwdLastSetCollection[0]);
                // Values 0 and 1 are skipped and leave PasswordLastChanged unset; any other value
                // is converted as a Windows file time.
                if (pwdLastSet != 0 && pwdLastSet != 1)
                {
                    user.PasswordLastChanged = DateTime.FromFileTimeUtc(pwdLastSet);
                }
            }

            var lastLogonTimeStampCollection = search.Attributes["lastLogonTimestamp"];
            if (lastLogonTimeStampCollection != null)
            {
                // Unlike the other time attributes, zero is not filtered here and converts to the
                // file-time epoch.
                user.LastLogonTimeStamp = DateTime.FromFileTimeUtc(Convert.ToInt64(lastLogonTimeStampCollection[0]));
            }

            var badPasswordTimeCollection = search.Attributes["badPasswordTime"];
            if (badPasswordTimeCollection != null)
            {
                var badPasswordTime = Convert.ToInt64(badPasswordTimeCollection[0]);
                if (badPasswordTime != 0)
                {
                    user.BadPasswordTime = DateTime.FromFileTimeUtc(badPasswordTime);
                }
            }
            
            // A missing badPwdCount becomes 0.
            user.BadPwdCount = GetIntValueSafe(search.Attributes["badPwdCount"]);

            user.TokenGroups = GetSids(search.Attributes["tokenGroups"]);

			return user;
        }

		/// <summary>
		/// Translates <see cref="SearchResultEntry"/> to <see cref="Computer"/>
		/// </summary>
        public static Computer ToComputer(this SearchResultEntry search)
        {
            var computer = (Computer) new Computer().AddCommonProperties(search);
            // Overwrites the sAMAccountName set by AddCommonProperties with the DNS host name; the
            // attribute must be present or indexing throws.
            computer.Name = search.Attributes["dNSHostName"][0].ToString();

            // userAccountControl is also indexed directly and must be present.
            computer.UserAccountControl = Convert.ToInt32(search.Attributes["userAccountControl"][0]);

            return computer;
        }

        private static string GetStringValueSafe(DirectoryAttribute collection)
        {
            // Returns null for both an absent attribute and one with no values.
            if (collection == null || collection.Count == 0) return null;
            return collection[0].ToString();
        }

        private static IEnumerable<string> GetSids(DirectoryAttribute collection)
        {
            var list = new List<string>();
            if (collection != null && collection.Count > 0)
            {
                for (var i = 0; i < collection.Count; i++)
                {
                    // Each value is read as bytes and turned into its string SID, so the list
                    // keeps the attribute's order.
                    list.Add(new SecurityIdentifier((byte[]) collection.GetValues(typeof (byte[]))[i], 0).ToString());
                }
            }
            return list;
        }

        private static int GetIntValueSafe(DirectoryAttribute collection)
        {
            if (collection == null || collection.Count == 0) return 0;
            // The first value is read as a string and parsed, so non-numeric text throws a
            // FormatException.
            return Convert.ToInt32(collection.GetValues(typeof(string))[0]);
        }

        public static DateTime ParseLdapTime(string time)
        {
			// Expects fourteen digits, a dot, one fractional digit and a literal Z; other forms
			// throw. Because the Z is matched as plain text, the result has an unspecified Kind
			// rather than UTC.
			return DateTime.ParseExact(time, "yyyyMMddHHmmss.f'Z'", System.Globalization.CultureInfo.InvariantCulture);
        }        
    }
}
