/*
 * Reads only the audit section (SACL) of a folder or file, applies one change to it in memory, and
 * writes it back. Each public method picks the folder or file path through Change and passes the
 * change as a delegate. Folder rules carry inheritance flags, so one rule covers the whole tree
 * below the folder, while file rules carry none. Nothing is stored until the set call at the end
 * of Change, and reading or writing audit rules needs the process to hold the security privilege,
 * or the calls throw.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Lanletec.Core.Common
{
    /// <summary>
    /// Changes the audit rules (SACL) of files and folders. A folder's rules are set to apply to
    /// its subfolders and files.
    /// </summary>
    public static class FileSytemHelpers
    {
        /// <summary>
        /// With PropagationFlags.None these flags make a rule apply to the folder itself, to its
        /// subfolders and to its files, at every depth.
        /// </summary>
        private const InheritanceFlags FolderInheritance = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;

        public static void RemoveAllDirectoryAuditRules(string path)
        {
            Change(path, true, RemoveAll);
        }

        public static void AddDirectoryAuditRule(string path, string account, FileSystemRights rights, AuditFlags flags)
        {
            Change(path, true, x => x.AddAuditRule(new FileSystemAuditRule(account, rights, FolderInheritance, PropagationFlags.None, flags)));
        }

        /// <summary>
        /// Removes every right the account is audited for with these flags.
        /// </summary>
        public static void RemoveDirectoryAuditRules(string path, string account, AuditFlags flags)
        {
            // The inheritance flags are the same as in AddDirectoryAuditRule, so this removal
            // matches the rules that method added.
            Change(path, true, x => x.RemoveAuditRule(new FileSystemAuditRule(account, FileSystemRights.FullControl, FolderInheritance, PropagationFlags.None, flags)));
        }

        public static void RemoveAllFileAuditRules(string path)
        {
            Change(path, false, RemoveAll);
        }

        public static void AddFileAuditRule(string path, string account, FileSystemRights rights, AuditFlags flags)
        {
            Change(path, false, x => x.AddAuditRule(new FileSystemAuditRule(account, rights, flags)));
        }

        public static void RemoveFileAuditRules(string path, string account, AuditFlags flags)
        {
            Change(path, false, x => x.RemoveAuditRule(new FileSystemAuditRule(account, FileSystemRights.FullControl, flags)));
        }

        /// <summary>
        /// Removes the explicit rules; inherited ones belong to the parent.
        /// </summary>
        private static void RemoveAll(FileSystemSecurity security)
        {
            // Only explicit rules are asked for, as SIDs, so no account name has to be translated;
            // the returned collection is separate from the descriptor, so removing rules while
            // walking it is allowed.
            foreach (FileSystemAuditRule rule in security.GetAuditRules(true, false, typeof(SecurityIdentifier)))
            {
                // The specific removal takes out the exact entry with all of its rights and flags,
                // not just part of it.
                security.RemoveAuditRuleSpecific(rule);
            }
        }

        private static void Change(string path, bool isDirectory, Action<FileSystemSecurity> change)
        {
            if (isDirectory)
            {
                // Only the Audit section is read, so writing it back leaves the owner and access
                // rules as they are.
                var security = Directory.GetAccessControl(path, AccessControlSections.Audit);
                change(security);
                Directory.SetAccessControl(path, security);
            }
            else
            {
                var security = File.GetAccessControl(path, AccessControlSections.Audit);
                change(security);
                File.SetAccessControl(path, security);
            }
        }
    }
}
