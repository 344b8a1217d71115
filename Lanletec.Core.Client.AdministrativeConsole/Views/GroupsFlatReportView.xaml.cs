/*
 * Code-behind for a flat report grid of group entries. On first load it takes the view model from
 * DataContext and finds the column filter controls inside the Sources grid. It then hooks each
 * control's change event, which copies the filter text into the model's Filter fields and calls
 * OnFilterUpdated. Whenever the grid's item collection changes, the hooking runs again after a
 * short delay. A reset event from the model clears every filter control, and Export passes a
 * chosen file name to the model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using System.Windows.Data;
using System.Collections.Specialized;
using System.Threading;
using DataGridFilterLibrary;
using DataGridFilterLibrary.Support;
using Microsoft.Win32;
using Lanletec.Core.Client.AdministrativeConsole.ViewModels;

namespace Lanletec.Core.Client.AdministrativeConsole.Views
{
    /// <summary>
    /// Interaction logic for GroupsFlatReportView.xaml
    /// </summary>
    public partial class GroupsFlatReportView
    {
        /// <summary>
        /// Holds the filter controls found by the latest InitFilter call. ResetFilter reads this
        /// field, which is why it calls InitFilter first.
        /// </summary>
        private IEnumerable<DataGridColumnFilter> _filters;
	    private GroupsFlatReportViewModel _model;

	    public GroupsFlatReportView()
        {
            InitializeComponent();
	        Loaded += OnLoaded;
    	}

	    private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
	    {
	        // The handlers below stay for the view's life, so a view shown again adds no more.
	        Loaded -= OnLoaded;
	        // The cast requires DataContext to already be a GroupsFlatReportViewModel when the
	        // view loads; any other type throws InvalidCastException here.
	        _model = (GroupsFlatReportViewModel) DataContext;
	        _model.OnFilterReset += (o, args) => ResetFilter();

	        // Each change to the item collection starts its own thread, waits one second and then
	        // re-runs InitFilter. This hooks the filter controls present after the change, and a
	        // burst of five changes leads to five InitFilter runs.
	        var collectionView = (CollectionView) CollectionViewSource.GetDefaultView(Sources.Items);
	        ((INotifyCollectionChanged) collectionView).CollectionChanged += (o, args) =>
	                                            new Thread(() =>
	                                                           {
	                                                               // A background thread does not keep the process
	                                                               // alive if the application exits during the wait.
	                                                               Thread.CurrentThread.IsBackground = true;
	                                                               Thread.Sleep(1000);
	                                                               // InitFilter walks the visual tree, so it has to run
	                                                               // on the UI dispatcher. BeginInvoke queues it there
	                                                               // without blocking the waiting thread.
	                                                               Application.Current.Dispatcher.BeginInvoke(new Action(InitFilter), null);
	                                                           }).Start();
	        // Hooks the filter controls that already exist when the view first loads, before any
	        // collection change.
	        InitFilter();
	    }

	    /// <summary>
	    /// Filters are re-found first, so the data cleared is that of the controls now on screen.
	    /// </summary>
	    private void ResetFilter()
	    {
	        InitFilter();
            foreach (var childElem in _filters.Where(x => x.FilterCurrentData != null))
            {
                var currentData = childElem.FilterCurrentData;
                currentData.ClearData();
            }
	        // The model is told only once, after every filter has been cleared.
	        _model.OnFilterUpdated();
	    }


        private void InitFilter()
        {
            _filters = Utils.FindVisualChildren<DataGridColumnFilter>(Sources);
            foreach (var childElem in _filters)
            {
                var currentData = childElem.FilterCurrentData;
                // Controls with no FilterCurrentData have nothing to raise events, so they are
                // left unhooked.
                if (currentData == null) continue;
                // Clearing earlier subscriptions before adding this one keeps repeated InitFilter
                // calls from stacking handlers.
                currentData.ResetSubscriptions();
                currentData.FilterChangedEvent += FilterOnFilterChangedEvent;
            }
        }

        /// <summary>
        /// Maps a column filter to the model field named by its binding path. Paths not listed here
        /// are ignored, but the model is still told to update.
        /// </summary>
        private void FilterOnFilterChangedEvent(object sender, EventArgs eventArgs)
        {
            // Only FilterData instances raise this event, since InitFilter subscribes on
            // FilterCurrentData objects alone.
            var filter = ((FilterData)sender);
            int badPwdCountFilter;
            switch (filter.ValuePropertyBindingPath)
            {
                case "Domain": 
                    _model.Filter.Domain = filter.QueryString;
                    break;
                case "PrincipalName":
                    _model.Filter.Name = filter.QueryString;
                    break;
                case "DistinguishedName":
                    _model.Filter.Dn = filter.QueryString;
                    break;
                case "BadPwdCount":
                    // Text that is not a whole number clears the count filter instead of failing.
                    if (Int32.TryParse(filter.QueryString, out badPwdCountFilter))
                    {
                        // For example, "3" sets the count to 3, while "", "abc" or "2.5" set it to
                        // null.
                        _model.Filter.BadPasswordCount = badPwdCountFilter;
                    }
                    else
                    {
                        _model.Filter.BadPasswordCount = null;
                    }
                    break;
                // Each range bound is set or cleared on its own, so a filter with only a "to" date
                // gives an open lower bound.
                case "LastLogonTime":
                    if (!string.IsNullOrEmpty(filter.QueryString))
                    {
                        // Only the first space-separated token is parsed, so "01.02.2020 00:00:00"
                        // gives a date at midnight local time. This follows the current culture's
                        // date format.
                        DateTime lastLogonFrom = DateTime.SpecifyKind(DateTime.Parse(filter.QueryString.Split(' ')[0]), DateTimeKind.Local);
                        _model.Filter.LastLogonTimeFrom = lastLogonFrom;
                    }
                    else
                    {
                        _model.Filter.LastLogonTimeFrom = null;
                    }
                    if (!string.IsNullOrEmpty(filter.QueryStringTo))
                    {
                        // The upper bound is also cut to its date, so "05.02.2020 18:30:00"
                        // becomes midnight at the start of that day, not its end.
                        DateTime lastLogonTo = DateTime.SpecifyKind(DateTime.Parse(filter.QueryStringTo.Split(' ')[0]), DateTimeKind.Local);
                        _model.Filter.LastLogonTimeTo = lastLogonTo;
                    }
                    else
                    {
                        _model.Filter.LastLogonTimeTo = null;
                    }
                    break;
                // Follows the same from/to parsing as LastLogonTime, but writes the bad-password
                // time range.
                case "BadPasswordTime":
                    if (!string.IsNullOrEmpty(filter.QueryString))
                    {
                        DateTime badPwdFrom = DateTime.SpecifyKind(DateTime.Parse(filter.QueryString.Split(' ')[0]), DateTimeKind.Local);
                        _model.Filter.BadPasswordTimeFrom = badPwdFrom;
                    }
                    else
                    {
                        _model.Filter.BadPasswordTimeFrom = null;
                    }
                    if (!string.IsNullOrEmpty(filter.QueryStringTo))
                    {
                        DateTime badPwdTo = DateTime.SpecifyKind(DateTime.Parse(filter.QueryStringTo.Split(' ')[0]), DateTimeKind.Local);
                        _model.Filter.BadPasswordTimeTo = badPwdTo;
                    }
                    else
                    {
                        _model.Filter.BadPasswordTimeTo = null;
                    }
                    break;
                // Follows the same from/to parsing as LastLogonTime, but writes the when-changed
                // range.
                case "WhenChanged":
                    if (!string.IsNullOrEmpty(filter.QueryString))
                    {
                        DateTime whenChangedFrom = DateTime.SpecifyKind(DateTime.Parse(filter.QueryString.Split(' ')[0]), DateTimeKind.Local);
                        _model.Filter.WhenChangedTimeFrom = whenChangedFrom;
                    }
                    else
                    {
                        _model.Filter.WhenChangedTimeFrom = null;
                    }
                    if (!string.IsNullOrEmpty(filter.QueryStringTo))
                    {
                        DateTime whenChangedTo = DateTime.SpecifyKind(DateTime.Parse(filter.QueryStringTo.Split(' ')[0]), DateTimeKind.Local);
                        _model.Filter.WhenChangedTimeTo = whenChangedTo;
                    }
                    else
                    {
                        _model.Filter.WhenChangedTimeTo = null;
                    }
                    break;
            }
            _model.OnFilterUpdated();
        }

        private void Export(object sender, RoutedEventArgs e)
        {
            // OverwritePrompt asks the user before an existing file is replaced. Choosing the
            // "All" entry allows a file name without a .csv extension.
            var saveFileDialog = new SaveFileDialog
            {
                OverwritePrompt = true,
                Filter = "CSV Files(*.csv)|*.csv|All(*.*)|*"
            };
            
            var result = saveFileDialog.ShowDialog();
            // ShowDialog returns null or false on cancel, so export runs only on a confirmed file
            // name.
            if (result == true)
            {
                _model.Export(saveFileDialog.FileName);
            }
        }
    }
}
