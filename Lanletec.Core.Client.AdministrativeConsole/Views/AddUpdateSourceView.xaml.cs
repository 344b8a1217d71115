/*
 * Hosts the add-or-update source form and carries the EventSource being edited; the child form
 * reads it back through the window's Content when it loads.
 */
using System.Windows.Controls;
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Client.AdministrativeConsole.Views {
    /// <summary>
    /// Interaction logic for AddUpdateSourceView.xaml
    /// </summary>
    public partial class AddUpdateSourceView : UserControl {
        public EventSource Source { get; set; }
        public AddUpdateSourceView(EventSource source) {
            Source = source;
            InitializeComponent();
        }
    }
}
