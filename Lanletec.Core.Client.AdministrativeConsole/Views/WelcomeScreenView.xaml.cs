using System.Windows;
using System.Windows.Controls;

namespace Lanletec.Core.Client.AdministrativeConsole.Views {
	/// <summary>
	/// Interaction logic for WelcomeScreenView.xaml
	/// </summary>
	public partial class WelcomeScreenView : UserControl {
        /// <summary>
        /// Initializes a new instance of the <see cref="WelcomeScreenView" /> class.
        /// </summary>
		public WelcomeScreenView() {
			InitializeComponent();
        }

        /// <summary>
        /// Fires when ok is clicked. Closes the view
        /// </summary>
        /// <param name="sender">Object configured to trigger method.</param>
        /// <param name="e">Event arguments.</param>
        private void Ok(object sender, RoutedEventArgs e) {
            // GetWindow returns null when the view is not hosted in a window, so closing is
            // skipped then.
            var window = Window.GetWindow(this);
		    if (window != null)
				window.Close();
        }

        /// <summary>
        /// Fires when the checkbox is selected. Updates show welcome screen setting.
        /// </summary>
        /// <param name="sender">Object configured to trigger method.</param>
        /// <param name="e">Event arguments.</param>
        private void DontShow(object sender, RoutedEventArgs e) {
            // The cast assumes this handler is wired only to a CheckBox.
            var checkBox = (CheckBox) sender;
            var manager = IoC.Get<ISettingsManager>();
            // An indeterminate (null) IsChecked counts as unchecked, so the welcome screen stays
            // enabled. Only a checked box turns it off.
            manager.ShowWelcomeScreen = !(checkBox.IsChecked ?? false);
        }
	}
}
