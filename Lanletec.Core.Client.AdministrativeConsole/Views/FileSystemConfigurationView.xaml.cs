/*
 * Code-behind for a grid of tracked file-system objects that turns the grid's column filters into
 * the view model's filter, opens an add/edit wizard in its own window and asks for the next page
 * when the grid is scrolled to the bottom. On the first Loaded event it takes the DataContext as
 * the view model, subscribes to the model's filter reset and wires every column filter. Each
 * filter change writes one field of the model's filter and then reloads. At most one wizard window
 * is kept in a field, and it is closed before a new one opens and when the view unloads.
 */
namespace Lanletec.Core.Client.AdministrativeConsole.Views
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using FirstFloor.ModernUI.Windows.Controls;
    using DataGridFilterLibrary;
    using DataGridFilterLibrary.Support;
    using Lanletec.Core.Client.AdministrativeConsole.Views.AddFsTrackObject;
    using Lanletec.Core.Client.AdministrativeConsole.ViewModels;
    using Lanletec.Core.Interchange;
    using Lanletec.Core.Interchange.Configuration;

    /// <summary>
    /// FileSystemConfigurationView class.
    /// </summary>
    public partial class FileSystemConfigurationView : UserControl
    {
        /// <summary>
        /// The single open wizard window, or null; set by AddFsTrackObject and cleared by
        /// CloseAddFsObjectWizard.
        /// </summary>
        EmptyModernWindow _addFsObjectWindows;

        FileSystemConfigurationViewModel _model;

        /// <summary>
        /// Column filter controls found in the visual tree of the Objects grid; found again on
        /// every InitFilter call.
        /// </summary>
        IEnumerable<DataGridColumnFilter> _filters;

        /// <summary>
        /// FileSystemConfigurationView constructor.
        /// </summary>
        public FileSystemConfigurationView()
        {
            this.InitializeComponent();

            Loaded += OnLoaded;
            // Closing here keeps the wizard window from outliving the view.
            Unloaded += (sender, args) => CloseAddFsObjectWizard();
        }

        void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // The handler below stays for the view's life, so a view shown again adds no more.
            Loaded -= OnLoaded;
            // DataContext must already be a FileSystemConfigurationViewModel when Loaded fires, or
            // this cast throws.
            _model = (FileSystemConfigurationViewModel) DataContext;
            _model.OnFilterReset += (o, args) => ResetFilter();
            InitFilter();
        }

        void ResetFilter()
        {
            InitFilter();

            // The filters are found and wired again before their data is cleared.
            foreach (var data in _filters.Where(x => x.FilterCurrentData != null).Select(x => x.FilterCurrentData))
            {
                data.ClearData();
            }
        }

        void InitFilter()
        {
            _filters = Utils.FindVisualChildren<DataGridColumnFilter>(Objects);

            foreach (var data in _filters.Where(x => x.FilterCurrentData != null).Select(x => x.FilterCurrentData))
            {
                // InitFilter runs on load and on every reset, so subscriptions are reset before
                // the handler is attached again.
                data.ResetSubscriptions();
                data.FilterChangedEvent += FilterOnFilterChangedEvent;
            }
        }

        void FilterOnFilterChangedEvent(object sender, EventArgs eventArgs)
        {
            var filterData = (FilterData) sender;
            var text = filterData.QueryString;

            // The column's binding path picks which filter field takes the query text; any other
            // path changes nothing but still reloads.
            switch (filterData.ValuePropertyBindingPath)
            {
                case "Path" :
                    _model.Filter.Path = text;
                    break;

                case "Type":
                    // "file" gives File and "folder" gives Folder; text holding both words, such
                    // as "file, folder", sets Type to null.
                    if (Lanletec.Core.Common.Utils.Contains("file", text, StringComparison.OrdinalIgnoreCase) && 
                        Lanletec.Core.Common.Utils.Contains("folder", text, StringComparison.OrdinalIgnoreCase))
                        _model.Filter.Type = null;
                    else
                        _model.Filter.Type = Lanletec.Core.Common.Utils.Contains("file", text, StringComparison.OrdinalIgnoreCase) ? ObjectTypes.File : ObjectTypes.Folder;
                    break;

                case "Server":
                    _model.Filter.Server = text;
                    break;

                case "LocalPath":
                    _model.Filter.LocalPath = text;
                    break;
            }

            _model.Reload();
        }

        void Add(object sender, RoutedEventArgs e)
        {
            Utils.CheckPermissions();
            AddFsTrackObject();
        }

        void Edit(object sender, RoutedEventArgs e)
        {
            Utils.CheckPermissions();
            // With no selected item this passes null and acts the same as Add.
            AddFsTrackObject(_model.SelectedItem);
        }

        private void AddFsTrackObject(FsObject selectedItem = null)
        {
            // Any wizard already open is closed, so only one exists at a time.
            CloseAddFsObjectWizard();

            _addFsObjectWindows = new EmptyModernWindow()
                                      {
                                          Content = new AddFsTrackObjectWizardView(selectedItem), 
                                          Width = 600, 
                                          Height = 400
                                      };
            _addFsObjectWindows.Show();
        }

        void CloseAddFsObjectWizard()
        {
            if (_addFsObjectWindows != null)
            {
                _addFsObjectWindows.Close();
                _addFsObjectWindows = null;
            }
        }

        void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Check enable to load next page 
            if (_model != null && (Math.Abs(e.ExtentHeight - e.VerticalOffset - e.ViewportHeight) < 1.0))
            {
                _model.LoadNextPage();
            }
        }
    }
}
