/*
 * A diagnostics view whose DataContext is the object returned by
 * CaliburnContentLoader.BindContent. Clicking a hyperlink starts its target as a process. Any
 * failure is shown through IUiManager instead of being thrown.
 */
using System.Windows.Documents;
using System.Windows.Navigation;
using Lanletec.Core.Client.AdministrativeConsole.Services;
using System.Diagnostics;

namespace Lanletec.Core.Client.AdministrativeConsole.Views
{
    using System;

    using Internal.UiManager;

    /// <summary>
    /// Interaction logic for DiagnosticView.xaml
    /// </summary>
    public partial class DiagnosticView
    {
        public DiagnosticView()
        {
            InitializeComponent();
            DataContext = CaliburnContentLoader.BindContent(this);
        }

        /// <summary>
        /// Folder the request navigate.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private void Folder_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The handler assumes it is attached only to Hyperlink elements; any other sender
            // fails the cast.
            var hyperlink = (Hyperlink)sender;
            var navigationPath = hyperlink.NavigateUri.ToString();
            try
            {
                Process.Start(new ProcessStartInfo(navigationPath));
            }
            catch (Exception ex)
            {
                // The exception message is shown to the user and the click still counts as
                // handled.
                IoC.Get<IUiManager>().ShowError(ex.Message);
            }
            // Marking the event handled stops the hyperlink's own navigation after the process has
            // been started.
            e.Handled = true;
        }
    }
}
