/*
 * Copies each column filter entry of the object access report grid into the view model's Filter
 * and reloads the model. Load, reset, paging, export and group picking work as in the logon report
 * view, with object name, source, server and access mask columns in place of computer and event
 * type columns. A details link in each row opens that event in a separate window; opening another,
 * or unloading the view, closes the window already shown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DataGridFilterLibrary;
using DataGridFilterLibrary.Support;
using FirstFloor.ModernUI.Windows.Controls;
using NLog;
using Lanletec.Core.Client.AdministrativeConsole.ViewModels;
using Lanletec.Core.Interchange.Events;
using Tulpep.ActiveDirectoryObjectPicker;
using Logger = NLog.Logger;
using TextBox = System.Windows.Controls.TextBox;
using Window = System.Windows.Window;

namespace Lanletec.Core.Client.AdministrativeConsole.Views
{
    public partial class ObjectAccessReportsView
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private System.Collections.Generic.IEnumerable<DataGridFilterLibrary.DataGridColumnFilter> _filters;
        private ObjectAccessReportsViewModel _model;
        /// <summary>
        /// Holds the details window now open, or null; CloseDetailsWindow and OpenDetails keep at
        /// most one.
        /// </summary>
        private EmptyModernWindow _detailsWindow;

        public ObjectAccessReportsView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The handler below stays for the view's life, so a view shown again adds no more.
            Loaded -= OnLoaded;
            _model = (ObjectAccessReportsViewModel)DataContext;
            // Resets raised by the model come back through this lambda, which rebuilds the
            // handlers and clears the entered filter data.
            _model.OnFilterReset += (o, args) => ResetFilter();

            InitFilter();
        }

        private void ResetFilter()
        {
            InitFilter();

            foreach (var column in _filters.Where(x => x.FilterCurrentData != null))
            {
                var filter = column.FilterCurrentData;
                filter.ClearData();
            }
        }

        private void InitFilter()
        {
            // Each reset calls this again, so subscriptions are reset before the handler is added;
            // otherwise it would be attached once more on every call.
            _filters = Utils.FindVisualChildren<DataGridColumnFilter>(DataControl);
            foreach (var column in _filters.Where(x => x.FilterCurrentData != null))
            {
                var filter = column.FilterCurrentData;
                filter.ResetSubscriptions();

                filter.FilterChangedEvent += FilterOnFilterChangedEvent;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            CloseDetailsWindow();
        }

        private void CloseDetailsWindow()
        {
            if (_detailsWindow != null)
            {
                _detailsWindow.Close();
                _detailsWindow = null;
            }
        }

        private void FilterOnFilterChangedEvent(object sender, EventArgs eventArgs)
        {
            // The binding path of the changed column chooses the Filter property; unknown paths
            // fall through but still cause a reload.
            var filterData = (FilterData)sender;

            switch (filterData.ValuePropertyBindingPath)
            {
                case "Time":
                    if (!string.IsNullOrEmpty(filterData.QueryString))
                    {
                        // Text after the first space, such as a time part, is dropped before
                        // parsing with the current culture; an empty box sets the bound to null.
                        var date = DateTime.Parse(filterData.QueryString.Split(' ')[0]);
                        _model.Filter.From = date;
                    }
                    else
                    {
                        _model.Filter.From = null;
                    }
                    if (!string.IsNullOrEmpty(filterData.QueryStringTo))
                    {
                        var date = DateTime.Parse(filterData.QueryStringTo.Split(' ')[0]);
                        _model.Filter.To = date;
                    }
                    else
                    {
                        _model.Filter.To = null;
                    }
                    break;
                case "UserDomain":
                    _model.Filter.UserDomain = filterData.QueryString;
                    break;
                case "UserName":
                    _model.Filter.UserName = filterData.QueryString;
                    break;
                case "Name":
                    _model.Filter.Name = filterData.QueryString;
                    break;
                case "Source":
                    _model.Filter.Source = filterData.QueryString;
                    break;
                case "Server":
                    _model.Filter.Server = filterData.QueryString;
                    break;
                case "Accesses":
                    // The query text goes through the event type's own converter to become the
                    // access mask stored on the filter.
                    _model.Filter.AccessMask = ObjectAccessEvent.StringToAccessMask(filterData.QueryString);
                    break;
                // Boolean.Parse takes True or False in any letter case; any other text throws
                // FormatException from this handler.
                case "IsSuccessful":
                    // An empty query clears the condition.
                    _model.Filter.IsSuccessful = string.IsNullOrEmpty(filterData.QueryString) ? (bool?)null : Boolean.Parse(filterData.QueryString);
                    break;
            }

            // Reload follows each single change and uses all the conditions the Filter holds at
            // that point.
            _model.Reload();
        }

        private void Export(object sender, RoutedEventArgs e)
        {
            // Only a confirmed save dialog, whose ShowDialog result is true, passes the chosen
            // path to the model's export.
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                OverwritePrompt = true,
                Filter = "CSV Files(*.csv)|*.csv|All(*.*)|*"
            };
            bool? dialogResult = dialog.ShowDialog();
            if (dialogResult == true)
            {
                var model = (ObjectAccessReportsViewModel)DataContext;
                model.Export(dialog.FileName);
            }
        }

        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A gap under 1 means the bottom. With an extent of 800, a viewport of 300 and an
            // offset of 499.5, the gap is 0.5, so the next page loads.
            if (_model != null && Math.Abs(e.ExtentHeight - e.VerticalOffset - e.ViewportHeight) < 1)
            {
                _model.LoadNextPage();
            }
        }

        private void Details_OnClick(object sender, RoutedEventArgs e)
        {
            // The handler needs a Hyperlink whose DataContext is the row's ObjectAccessEvent; if
            // either check fails, it logs an error and ignores the click.
            var hl = sender as Hyperlink;
            if (hl == null)
            {
                Logger.Error("Invalid Details control type: {0}", sender.GetType());
                return;
            }

            var @event = hl.DataContext as ObjectAccessEvent;
            if (@event == null)
            {
                Logger.Error("Can't get ObjectAccessEvent from DataContext: {0}", hl.DataContext);
                return;
            }

            OpenDetails(@event);
        }

        private void OpenDetails(ObjectAccessEvent accessEvent)
        {
            // Any earlier details window is closed first, so a new click replaces the window
            // rather than adding another.
            CloseDetailsWindow();

            var content = new ObjectAccessEventDetailsView(accessEvent);
            // Height depends on the mask. Exactly 0x80000 gives 300, and any other value gives
            // 600, including one that has that bit along with others.
            _detailsWindow = new EmptyModernWindow
            {
                Content = content, 
                Width = 700, 
                Height = accessEvent.AccessMask == 0x80000 ? 300 : 600
            };

            _detailsWindow.Show();
        }

        private void BrowseGroups_OnClick(object sender, RoutedEventArgs e)
        {
            var groupObjectPicker = new DirectoryObjectPickerDialog
            {
                AllowedObjectTypes = ObjectTypes.Groups,
                DefaultObjectTypes = ObjectTypes.Groups,
                AllowedLocations = Locations.All,
                DefaultLocations = Locations.JoinedDomain,
                MultiSelect = true,
                ShowAdvancedView = true
            };

            if (groupObjectPicker.ShowDialog() == System.Windows.Forms.DialogResult.OK &&
                groupObjectPicker.SelectedObjects != null)
            {
                var model = (ObjectAccessReportsViewModel)DataContext;
                // Selected group names are passed on as a deferred Select query; a cancelled
                // dialog or a null selection keeps the model's previous value.
                model.IncludeMembers = groupObjectPicker.SelectedObjects.Select(x => x.Name);
            }
        }
    }
}
