/*
 * Caliburn.Micro screen with only an empty constructor and no state.
 */
using Caliburn.Micro;

namespace Lanletec.Core.Client.AdministrativeConsole.ViewModels
{
    public class AddUpdateSourceViewModel : Screen
    {
        public AddUpdateSourceViewModel()
        {
        }
    }
}
