/*
 * Turns the logon report grid's per-column filter entries into conditions on the view model's
 * Filter, then asks the model to reload. On first load the view takes its model from DataContext,
 * finds the column filters inside DataControl and attaches one change handler to each. A reset
 * raised by the model repeats that search and clears each filter's entered data. Scrolling to the
 * bottom pulls the next page, the export button passes a chosen file path to the model, and the
 * group picker hands selected directory group names to the model.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DataGridFilterLibrary;
using DataGridFilterLibrary.Support;
using Lanletec.Core.Client.AdministrativeConsole.ViewModels;
using Lanletec.Core.Common;
using Lanletec.Core.Interchange.Events;
using Tulpep.ActiveDirectoryObjectPicker;
using TextBox = System.Windows.Controls.TextBox;

namespace Lanletec.Core.Client.AdministrativeConsole.Views
{
    public partial class LogonReportsView 
    {
        private System.Collections.Generic.IEnumerable<DataGridFilterLibrary.DataGridColumnFilter> _filters;
        /// <summary>
        /// Set from DataContext in OnLoaded and null until then, which is why ScrollChanged checks
        /// it.
        /// </summary>
        private LogonReportsViewModel _model;

        public LogonReportsView()
        {
            InitializeComponent();

            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The handler below stays for the view's life, so a view shown again adds no more.
            Loaded -= OnLoaded;
            _model = (LogonReportsViewModel)DataContext;
            // The model's reset reaches the grid only through this lambda, which rewires the
            // handlers and then clears each column's entered text.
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
            // Only filters that already carry FilterCurrentData are wired. InitFilter runs again
            // on each reset, and += alone would attach this handler once more every time, so the
            // subscriptions are reset before it is added.
            _filters = Utils.FindVisualChildren<DataGridColumnFilter>(DataControl);
            foreach (var column in _filters.Where(x => x.FilterCurrentData != null))
            {
                var filter = column.FilterCurrentData;
                filter.ResetSubscriptions();

                filter.FilterChangedEvent += FilterOnFilterChangedEvent;
            }
        }

        private void FilterOnFilterChangedEvent(object sender, EventArgs eventArgs)
        {
            // Every changed column filter ends here. Its binding path picks which Filter property
            // takes the query text, and paths not listed change nothing but still trigger the
            // reload at the end.
            var filterData = (FilterData)sender;

            switch (filterData.ValuePropertyBindingPath)
            {
                case "Time":
                    if (!string.IsNullOrEmpty(filterData.QueryString))
                    {
                        // Only the text before the first space is parsed, so a date followed by a
                        // time keeps just the date. Parsing follows the current culture, and an
                        // empty box sets the bound to null.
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
                case "TargetComputerName":
                    _model.Filter.TargetComputerName = filterData.QueryString;
                    break;
                case "TargetComputerIp":
                    _model.Filter.TargetComputerIp = filterData.QueryString;
                    break;
                case "SourceComputerName":
                    _model.Filter.SourceComputerName = filterData.QueryString;
                    break;
                case "SourceComputerIp":
                    _model.Filter.SourceComputerIp = filterData.QueryString;
                    break;
                case "Type":
                    // Matching tests whether the query is a substring of each word. An empty query
                    // or text found in both words, such as "log", removes the condition. "logon"
                    // or "n" selects Logon, and any other text, such as "off" or "x", falls
                    // through to Logoff.
                    if ("logon".Contains(filterData.QueryString, StringComparison.OrdinalIgnoreCase) && 
                        "logoff".Contains(filterData.QueryString, StringComparison.OrdinalIgnoreCase))
                        _model.Filter.Type = null;
                    else if ("logon".Contains(filterData.QueryString, StringComparison.OrdinalIgnoreCase))
                        _model.Filter.Type = LogonEventType.Logon;
                    else
                        _model.Filter.Type = LogonEventType.Logoff;
                    break;
                // Boolean.Parse accepts True or False in any letter case; any other text throws
                // FormatException out of this handler.
                case "IsSuccessful":
                    // An empty query clears the condition.
                    _model.Filter.IsSuccessful = string.IsNullOrEmpty(filterData.QueryString) ? (bool?)null : Boolean.Parse(filterData.QueryString);
                    break;
            }

            _model.Reload();
        }

        private void Export(object sender, RoutedEventArgs e)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
            {
                OverwritePrompt = true,
                Filter = "CSV Files(*.csv)|*.csv|All(*.*)|*"
            };
            bool? dialogResult = dialog.ShowDialog();
            if (dialogResult == true)
            {
                var model = (LogonReportsViewModel)DataContext;
                model.Export(dialog.FileName);
            }
        }

        private void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // A gap under 1 between the extent and the offset plus the viewport counts as the
            // bottom. With an extent of 1000, a viewport of 400 and an offset of 600 the gap is 0,
            // so the next page loads.
            if (_model != null && Math.Abs(e.ExtentHeight - e.VerticalOffset - e.ViewportHeight) < 1)
            {
                _model.LoadNextPage();
            }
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
                var model = (LogonReportsViewModel) DataContext;
                // Select is deferred, so IncludeMembers receives a query over the picked names
                // rather than a filled list.
                model.IncludeMembers = groupObjectPicker.SelectedObjects.Select(x => x.Name); 
            }
        }
    }
}
