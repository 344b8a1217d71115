/*
 * Code-behind for the groups and users reports page. It caches its view model on load, exports to
 * a file chosen through a save dialog, and navigates the enclosing frame to a flat report view
 * when a report tile is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FirstFloor.ModernUI.Windows.Controls;
using FirstFloor.ModernUI.Windows.Navigation;
using Microsoft.Win32;
using Lanletec.Core.Client.AdministrativeConsole.Controls.Tiles;
using Lanletec.Core.Client.AdministrativeConsole.ViewModels;
using Lanletec.Core.Interchange.Reports;

namespace Lanletec.Core.Client.AdministrativeConsole.Views {
    public partial class GroupsAndUsersReportsView : UserControl {
        private GroupsAndUsersReportsViewModel _model;
        public GroupsAndUsersReportsView() {
            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs e) {
            // _model is set only here, so Export depends on the control having loaded first.
            _model = (GroupsAndUsersReportsViewModel)DataContext;
        }

        private void Export(object sender, RoutedEventArgs e) {
            var dialog = new SaveFileDialog {
                OverwritePrompt = true,
                Filter = "CSV Files(*.csv)|*.csv|All(*.*)|*"
            };
            var result = dialog.ShowDialog();
            // ShowDialog returns a nullable bool; only an explicit true, meaning the user
            // confirmed a file name, starts the export.
            if (result == true)
                _model.Export(dialog.FileName);
        }

        private void OpenReport(object sender, MouseButtonEventArgs e) {
            var dc = ((MetroTile)sender).DataContext;
            var report = (AdObjectsReport)dc;
            // The report Id goes in the query string, for example Id 7 gives
            // "/Views/GroupsFlatReportView.xaml?Id=7".
            var uri = new Uri("/Views/GroupsFlatReportView.xaml?Id=" + report.Id, UriKind.Relative);
            // With a null name, FindFrame returns the closest frame that contains this control.
            var frame = NavigationHelper.FindFrame(null, this);
            frame.Source = uri;

        }


    }
}
