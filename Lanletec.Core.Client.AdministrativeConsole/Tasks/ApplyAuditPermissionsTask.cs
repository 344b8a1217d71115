/*
 * Sets or removes file system audit rules for one account on one path. The object type picks the
 * directory or file helpers, and the ApplyType picks apply or removal. The constructor only stores
 * its arguments, and all work happens in ExecuteImlp. ExecuteImlp logs any exception and keeps its
 * message in Error instead of throwing.
 */
using System;
using System.Security.AccessControl;
using NLog;
using Lanletec.Core.Common;
using Lanletec.Core.Internal.Tasks;
using Lanletec.Core.Interchange;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
	public class ApplyAuditPermissionsTask : TaskBase
	{
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private readonly string _path;
		private readonly string _acccount;
		private readonly ObjectTypes _objectType;
		private readonly ApplyType _type;
		private readonly FileSystemRights _rights;
		private readonly AuditFlags _auditRule;

		/// <summary>
		/// When auditRule is omitted it is Success, the same flag the removal branches always pass.
		/// </summary>
		public ApplyAuditPermissionsTask(string path, string acccount, ObjectTypes objectType, ApplyType type, FileSystemRights rights, AuditFlags auditRule = AuditFlags.Success)
		{
			Logger.Debug("Created ApplyAuditPermissionsTask");
			_path = path;
			_acccount = acccount;
			_objectType = objectType;
			_type = type;
			_rights = rights;
			_auditRule = auditRule;
		}

		/// <summary>
		/// Stays null after a run without an exception, since only the catch block sets it, so
		/// callers check it instead of catching.
		/// </summary>
		public string Error { get; set; }

		/// <summary>
		/// Apply replaces every existing audit rule with the single given rule. Removal only
		/// removes the account's Success rules, whatever audit flags were used when applying.
		/// </summary>
		protected override void ExecuteImlp()
		{
			try
			{
				// Any object type other than Folder is handled as a file.
				if (_objectType == ObjectTypes.Folder)
				{
					// Any ApplyType other than Apply takes the removal branch, here and in the
					// file branch below.
					if (_type == ApplyType.Apply)
					{
						Logger.Debug("RemoveAllDirectoryAuditRules {0}", _path);
						// Clearing must come before the add, or the rule added next would be wiped
						// with the rest.
						FileSytemHelpers.RemoveAllDirectoryAuditRules(_path);

						Logger.Debug("AddDirectoryAuditRule {0} for {1}", _path, _acccount);
						FileSytemHelpers.AddDirectoryAuditRule(_path, _acccount, _rights, _auditRule);
					}
					else
					{

						Logger.Debug("RemoveDirectoryAuditRules {0} for {1}", _path, _acccount);
						FileSytemHelpers.RemoveDirectoryAuditRules(_path, _acccount, AuditFlags.Success);
					}
				}
				else
				{
					if (_type == ApplyType.Apply)
					{
						Logger.Debug("RemoveAllFileAuditRules {0}", _path);
						FileSytemHelpers.RemoveAllFileAuditRules(_path);

						Logger.Debug("AddDirectoryAuditRule {0} for {1}", _path, _acccount);
						FileSytemHelpers.AddFileAuditRule(_path, _acccount, _rights, _auditRule);
					}
					else
					{
						Logger.Debug("RemoveFileAuditRules {0} for {1}", _path, _acccount);
						FileSytemHelpers.RemoveFileAuditRules(_path, _acccount, AuditFlags.Success);
					}
				}
			}
			catch (Exception e)
			{
				// The full exception goes to the log, while Error keeps only its message.
				Logger.Error(e, "Can't ApplyAuditPermissionsTask");
				Error = e.Message;
			}
		}
	}
}
