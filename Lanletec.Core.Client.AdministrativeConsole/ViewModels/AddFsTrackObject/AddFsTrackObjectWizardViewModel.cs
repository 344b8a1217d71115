/*
 * A wizard screen that subscribes to task messages, but its constructor and handler do nothing.
 */
using Caliburn.Micro;
using Lanletec.Core.Internal.EventAggregator;
using Lanletec.Core.Internal.Messages;

namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels.AddFsTrackObject {
	public class AddFsTrackObjectWizardViewModel : Screen, IHandler<TaskMessage> {
		public AddFsTrackObjectWizardViewModel() {
		}

		public void Handle(TaskMessage message) {
		}
	}
}
