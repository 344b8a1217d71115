/*
 * Code-behind for picking the path of a file-system object to track. The Folder and File choices
 * decide whether Browse opens a folder or a file dialog, and a chosen path is written to the view
 * model's Path. The view model is taken from DataContext only once the control has loaded. That is
 * also when an item passed in for editing pre-fills the path and the type. Folder starts checked,
 * so a new object defaults to a folder.
 */
namespace Lanletec.Core.Client.AdministrativeConsole.Views.AddFsTrackObject
{
    using System.Windows;
    using System.Windows.Controls;

    using Ookii.Dialogs.Wpf;

    using Lanletec.Core.Client.AdministrativeConsole.ViewModels.AddFsTrackObject;
    using Lanletec.Core.Interchange;
    using Lanletec.Core.Interchange.Configuration;

    using Microsoft.Win32;

    /// <summary>
    /// Interaction logic for AddFsTrackObjectPathView.xaml
    /// </summary>
    public partial class AddFsTrackObjectPathView : UserControl
    {
        private readonly FsObject _selectedItem;

        private AddFsTrackObjectPathViewModel _model;

        public AddFsTrackObjectPathView(FsObject selectedItem)
        {
            _selectedItem = selectedItem;
            InitializeComponent();

            Folder.IsChecked = true;

            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Browse relies on _model being set here, so it works only after Loaded.
            this._model = (AddFsTrackObjectPathViewModel)DataContext;

            if (_selectedItem != null)
            {
                _model.Path = _selectedItem.Path;
                Folder.IsChecked = _selectedItem.Type == ObjectTypes.Folder;
                File.IsChecked = _selectedItem.Type == ObjectTypes.File;
            }
        }

        private void Browse(object sender, RoutedEventArgs e)
        {
            string path;

            if (Folder.IsChecked == true)
            {
                path = OpenFolder();
            }
            else
            {
                path = OpenFile();
            }

            // A cancelled dialog returns null and leaves the current path unchanged.
            if (path != null)
            {
                _model.Path = path;
            }
        }

        private string OpenFile()
        {
            var ofd = new OpenFileDialog();
            var result = ofd.ShowDialog();
            if (result == true)
            {
                return ofd.FileName;
            }

            return null;
        }

        private string OpenFolder()
        {
            var ofd = new VistaFolderBrowserDialog();
            var result = ofd.ShowDialog();
            if (result == true)
            {
                return ofd.SelectedPath;
            }

            return null;
        }
    }
}
