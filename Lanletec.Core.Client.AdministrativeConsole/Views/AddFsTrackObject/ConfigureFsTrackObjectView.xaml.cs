/*
 * The second wizard page passes ObjectType and Path to its view model and exposes the model's
 * error, server name and local path to the wizard. The model is taken from DataContext on Loaded.
 * Values set before then are held in fields and pushed on Loaded; later values are forwarded at
 * once. When an existing FsObject is given, its Id and audit rights preset four access flags. The
 * model's OnClose closes the hosting window.
 */
using System;
using System.Windows;
using Lanletec.Core.Client.AdministrativeConsole.ViewModels.AddFsTrackObject;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.Configuration;

namespace Lanletec.Core.Client.AdministrativeConsole.Views.AddFsTrackObject
{
    /// <summary>
    /// Interaction logic for ConfigureFsTrackObjectView.xaml
    /// </summary>
    public partial class ConfigureFsTrackObjectView
    {
        /// <summary>
        /// A null item means nothing is pre-filled on Loaded.
        /// </summary>
        private readonly FsObject _selectedItem;
        private ObjectTypes _objectType;
        /// <summary>
        /// Null until Loaded, so the getters below return null before then and Apply needs the page
        /// to have loaded.
        /// </summary>
        private ConfigureFsTrackObjectViewModel _model;
        private string _path;

        public ConfigureFsTrackObjectView(FsObject selectedItem)
        {
            _selectedItem = selectedItem;
            InitializeComponent();
            Loaded += OnLoaded;
        }

        public ObjectTypes ObjectType 
        {
            get { return _objectType; }
            // The value is stored in any case and forwarded only when a model exists, so it is not
            // lost before Loaded.
            set 
            {
                _objectType = value;
                if (_model != null) _model.ObjectType = _objectType;
            }
        }

        public string Path
        {
            get { return _path; }
            set
            {
                _path = value;
                if (_model != null) _model.Path = _path;
            }
        }

        public string Error
        {
            get 
            { 
                // A server-name error takes priority. The local-path error is returned only when
                // the server error is null or empty; for example, server "" and local "bad" give
                // "bad".
                if (_model == null) return null;
                return String.IsNullOrEmpty(_model.ServerNameResolveError) 
                    ? _model.LocalPathResolveError 
                    : _model.ServerNameResolveError; 
            }
        }

        public string Server
        {
            get
            {
                if (_model == null) return null;
                return _model.ServerName;
            }
        }

        public string LocalPath
        {
            get
            {
                if (_model == null) return null;
                return _model.LocalPath;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // DataContext must be a ConfigureFsTrackObjectViewModel at this point, or the cast
            // throws.
            _model = ((ConfigureFsTrackObjectViewModel)DataContext);
            _model.ObjectType = ObjectType;
            _model.Path = Path;
            _model.OnClose += OnCancel;

            if (_selectedItem == null) return;
            _model.Id = _selectedItem.Id;
            // Each flag is true only when every bit of its group is set. ModifyAccess needs all
            // four write rights, so WriteData alone gives false.
            _model.ReadAccess = (_selectedItem.AuditRights & ObjectRights.ReadData) == ObjectRights.ReadData;
            _model.ModifyAccess = (_selectedItem.AuditRights & (ObjectRights.WriteData | ObjectRights.AppendData | ObjectRights.WriteAttributes | ObjectRights.WriteExtendedAttributes)) == (ObjectRights.WriteData | ObjectRights.AppendData | ObjectRights.WriteAttributes | ObjectRights.WriteExtendedAttributes);
            _model.PermissionsAccess = (_selectedItem.AuditRights & ObjectRights.WritePermissions) == ObjectRights.WritePermissions;
            _model.TakeOwnerAccess = (_selectedItem.AuditRights & ObjectRights.TakeOwnership) == ObjectRights.TakeOwnership;
        }

        public void Apply()
        {
            _model.Apply();
        }

        private void OnCancel(object sender, EventArgs eventArgs)
        {
            // GetWindow returns null when the page is not inside a window; nothing is closed then.
            var window = Window.GetWindow(this);
            if (window != null) window.Close();
        }
    }
}
