/*
 * Checks the licenses against the configured event sources and throws an exception with a
 * user-facing message when a needed license is expired or over its limit. Licenses and sources are
 * fetched first; if that fails, the error is only logged and the check passes. Each source is
 * classified by its collectors, and each collector maps to its own product name. Subscription
 * licenses for a separate product are checked regardless of which sources exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using Lanletec.Core.Interchange.EventSources;
using Lanletec.Core.Interchange.License;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
	public class CheckLicenseTask : TaskBase
	{
		private new static readonly Logger Logger = LogManager.GetCurrentClassLogger();
		private readonly IServerManager _serverManager;
		private IEnumerable<LicenseInfo> _licenses;
		private IEnumerable<EventSource> _sources;

		public CheckLicenseTask(IServerManager serverManager)
		{
			Logger.Debug("Created CheckLicenseTask");
			_licenses = new List<LicenseInfo>();
			_serverManager = serverManager;
		}

		protected override void ExecuteImlp()
		{
			try
			{
				// ToList fetches the licenses once, because they are queried repeatedly below.
				_licenses = _serverManager.GetLicenses().ToList();
				_sources = _serverManager.GetSources();
			}
			catch (Exception e)
			{
				Logger.Error(e, "Can't check license.");
				return;
			}

			foreach (var source in _sources)
			{
				// A source with both collectors is checked only against the logon product, because
				// the else branch is then skipped.
				if (source.Collectors.Any(col => col.Name == "dclogonscollector"))
				{
					// Expiry is tested before the limit, so a license that is both expired and
					// exceeded reports expiry. The first failing source ends the check.
					if (_licenses.Any(x => x.State == LicenseState.Expired && x.ProductName == "CysaNor Logon Reporter"))
					{
						throw new Exception("The product license has expired and must be renewed.\n\nFor more information go to http://vendor.example/pricing");
					}

					if (_licenses.Any(x => x.Exceeded && x.ProductName == "CysaNor Logon Reporter"))
					{
						throw new Exception("You have exceeded the number of monitored computers allowed with this license. Please purchase additional licenses to remove this restriction.\n\nFor more information go to http://vendor.example/pricing");
					}
				}
				else if (source.Collectors.Any(col => col.Name == "objectaccesscollector"))
				{
					if (_licenses.Any(x => x.State == LicenseState.Expired && x.ProductName == "CysaNor File System Auditor"))
					{
						throw new Exception("The product license has expired and must be renewed.\n\nFor more information go to http://vendor.example/pricing");
					}

					if (_licenses.Any(x => x.Exceeded && x.ProductName == "CysaNor File System Auditor"))
					{
						throw new Exception("You have exceeded the number of monitored computers allowed with this license. Please purchase additional licenses to remove this restriction.\n\nFor more information go to http://vendor.example/pricing");
					}
				}
			}

			// Unlike the per-source checks, these apply only to subscription licenses and run even
			// when there are no sources.
			if (_licenses.Any(x => x.State == LicenseState.Expired && x.Type == LicenseType.Subscription && x.ProductName == "CysaNor Group Reporter"))
			{
				throw new Exception("The product license has expired and must be renewed.\n\nFor more information go to http://vendor.example/pricing");
			}

			if (_licenses.Any(x => x.Exceeded && x.Type == LicenseType.Subscription && x.ProductName == "CysaNor Group Reporter"))
			{
				throw new Exception("You have exceeded the number of users allowed with this license. Please purchase additional licenses to remove this restriction.\n\nFor more information go to http://vendor.example/pricing");
			}
		}
	}
}
