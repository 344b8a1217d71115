/*
 * Code-behind for a contacts view; clicking one of its hyperlinks starts a process from the link's
 * address instead of navigating inside the view.
 */
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System.Windows.Navigation;

namespace Lanletec.Core.Client.AdministrativeConsole.Views
{
    /// <summary>
    /// Interaction logic for Contacts.xaml
    /// </summary>
    public partial class Contacts : UserControl{
        public Contacts() {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var link = (Hyperlink) sender;
            var gotTo = link.NavigateUri.ToString();
            Process.Start(new ProcessStartInfo(gotTo));
            // Marking the event handled stops further handlers from processing this navigation
            // request.
            e.Handled = true;
        } 
    }
}
