/*
 * Code-behind for the form that adds or updates a computer event source. When the control loads,
 * it takes its view model from DataContext and closes the host window when that view model raises
 * OnClose. It also copies the source being edited from the hosting AddUpdateSourceView and locks
 * the computer name in update mode. The browse button opens an Active Directory computer picker
 * and writes the chosen names into the view model.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Lanletec.Core.Client.AdministrativeConsole.ViewModels;
using Lanletec.Core.Interchange.EventSources;
using Tulpep.ActiveDirectoryObjectPicker;

namespace Lanletec.Core.Client.AdministrativeConsole.Views {
    /// <summary>
    /// Interaction logic for AddUpdateComputerSourceView.xaml
    /// </summary>
    public partial class AddUpdateComputerSourceView : System.Windows.Controls.UserControl {
        public AddUpdateComputerSourceView() {
            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        /// <summary>
        /// DataContext must already be an AddUpdateComputerSourceViewModel when Loaded fires, or
        /// the cast throws.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs) {
            var vm = (AddUpdateComputerSourceViewModel)DataContext;
            vm.OnClose += OnCancel;
            Keyboard.Focus(ComputerName);


            var window = Window.GetWindow(this);
            if (window == null) return;
            // The window's content is expected to be AddUpdateSourceView; its Source is copied
            // only when non-null, so the view model keeps its own value otherwise.
            var content = (AddUpdateSourceView)window.Content;
            if (content.Source != null)
                vm.Source = content.Source;

            // In update mode both the name box and the browse button are disabled, so only a
            // source being added can get a new computer name.
            Browse.IsEnabled = ComputerName.IsEnabled = !vm.IsUpdate;
            AddUpdate.Content = vm.IsUpdate ? "update" : "add";
        }

        private void OnCancel(object sender, System.EventArgs eventArgs) {
            var window = Window.GetWindow(this);
            if (window != null)
                window.Close();
        }

        private void Browse_OnClick(object sender, RoutedEventArgs e) {
            var dialog = new DirectoryObjectPickerDialog {
                AllowedObjectTypes = ObjectTypes.Computers,
                DefaultObjectTypes = ObjectTypes.Computers,
                AllowedLocations = Locations.All,
                DefaultLocations = Locations.JoinedDomain,
                MultiSelect = true,
                ShowAdvancedView = true
            };
            // If the user cancels or nothing is selected, the current name is left as it is.
            if (dialog.ShowDialog() != DialogResult.OK || dialog.SelectedObjects == null)
                return;
            var vm = (AddUpdateComputerSourceViewModel)DataContext;
            // Several picks are joined with semicolons, for example choosing PC1 and PC2 sets
            // "PC1;PC2".
            vm.ComputerName = string.Join(";", dialog.SelectedObjects.Select(x => x.Name));
        }
    }
}
