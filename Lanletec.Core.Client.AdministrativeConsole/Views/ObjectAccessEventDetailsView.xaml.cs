/*
 * Shows the details of one ObjectAccessEvent passed to the constructor. On load it hands the event
 * to the view model taken from DataContext, and it closes the host window when the view model
 * raises OnClose.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Lanletec.Core.Client.AdministrativeConsole.ViewModels;
using Lanletec.Core.Interchange.Events;

namespace Lanletec.Core.Client.AdministrativeConsole.Views {
    public partial class ObjectAccessEventDetailsView : UserControl {
        private readonly ObjectAccessEvent _accessEvent;

        public ObjectAccessEventDetailsView(ObjectAccessEvent accessEvent) {
            // Kept until Loaded, where it is given to the view model found in DataContext.
            _accessEvent = accessEvent;
            InitializeComponent();
            this.Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs) {
            var vm = (ObjectAccessEventDetailsViewModel)DataContext;
            vm.AccessEvent = _accessEvent;
            vm.OnClose += OnCancel;
        }

        private void OnCancel(object sender, EventArgs eventArgs) {
            var window = Window.GetWindow(this);
            // GetWindow returns null when the control is not inside a window, and then nothing is
            // closed.
            if (window != null)
                window.Close();
        }
    }
}
