/*
 * Sends one license string to the server manager. Exceptions from AddLicense are not caught here
 * and leave ExecuteImlp.
 */
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
	public class AddLicenseTask : TaskBase
	{
		private readonly string _license;
		private readonly IServerManager _serverManager;

		public AddLicenseTask(string license, IServerManager serverManager)
		{
			_license = license;
			_serverManager = serverManager;
		}

		protected override void ExecuteImlp()
		{
			_serverManager.AddLicense(_license);
		}
	}
}
