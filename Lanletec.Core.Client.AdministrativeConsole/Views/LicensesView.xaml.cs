/*
 * A licences view bound through CaliburnContentLoader. It lets the user pick a licence file, reads
 * its full text and passes it to LicensesViewModel.AddLicense. Hyperlinks start their target as a
 * process.
 */
using System.Windows.Documents;
using System.Windows.Navigation;
using Microsoft.Win32;
using Lanletec.Core.Client.AdministrativeConsole.Services;
using Lanletec.Core.Client.AdministrativeConsole.ViewModels;
using System.Windows;
using System.Diagnostics;
using System.IO;

namespace Lanletec.Core.Client.AdministrativeConsole.Views
{
    /// <summary>
    /// Interaction logic for LicensesView.xaml
    /// </summary>
    public partial class LicensesView
    {
        public LicensesView()
        {
            InitializeComponent();
            DataContext = CaliburnContentLoader.BindContent(this);
        }

        private void AddLicense(object sender, RoutedEventArgs e)
        {
            // The filter lists .lic files first, with a second entry that matches all files.
            var openFileDialog = new OpenFileDialog { Filter = "License Files(*.lic)|*.lic|All(*.*)|*" };

            // ShowDialog returns a nullable bool, so a cancel or null result adds nothing.
            if (openFileDialog.ShowDialog() == true)
            {
                var licenseBody = File.ReadAllText(openFileDialog.FileName);
                // DataContext must be the LicensesViewModel set in the constructor.
                var model = (LicensesViewModel)DataContext;
                model.AddLicense(licenseBody);
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            var hyperlink = (Hyperlink)sender;
            var navigationPath = hyperlink.NavigateUri.ToString();
            Process.Start(new ProcessStartInfo(navigationPath));
            // Setting Handled stops the hyperlink from navigating on its own.
            e.Handled = true;
        }
    }
}
