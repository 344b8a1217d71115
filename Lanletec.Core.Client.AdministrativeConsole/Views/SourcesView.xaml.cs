/*
 * Opens one add or edit window at a time for event sources. It passes null for a new source or the
 * model's selected item for an edit, and closes that window when the view unloads.
 */
using System.Windows;
using Lanletec.Core.Client.AdministrativeConsole.ViewModels;
using Lanletec.Core.Interchange.EventSources;
using Window = System.Windows.Window;

namespace Lanletec.Core.Client.AdministrativeConsole.Views
{
    public partial class SourcesView
    {
        private EmptyModernWindow _addSourceWindow;
        private SourcesViewModel _model;

        public SourcesView()
        {
            InitializeComponent();

            // The model is read again from DataContext on every load and stays null until the
            // first one.
            Loaded += (sender, args) => _model = (SourcesViewModel) DataContext;
            Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            CloseAddSourceDialog();
        }

        private void CloseAddSourceDialog()
        {
            if (_addSourceWindow != null)
            {
                _addSourceWindow.Close();
                _addSourceWindow = null;
            }
        }

        private void AddSource(object sender, RoutedEventArgs e)
        {
            AddUpdateSource(null);
        }

        private void EditSource(object sender, RoutedEventArgs e)
        {
            AddUpdateSource(_model.SelectedItem);
        }

        private void AddUpdateSource(EventSource source)
        {
            // Closing first means only one add or edit window is ever open.
            CloseAddSourceDialog();

            var content = new AddUpdateSourceView(source);
            _addSourceWindow = new EmptyModernWindow {Content = content, Width = 600, Height = 350};
            _addSourceWindow.Show();
        }
    }
}
