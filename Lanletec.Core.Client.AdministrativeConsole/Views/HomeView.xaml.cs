using System.Windows.Controls;

namespace Lanletec.Core.Client.AdministrativeConsole.Views {
    public partial class HomeView : UserControl {
        /// <summary>
        /// Initializes a new instance of the <see cref="HomeView" /> class.
        /// </summary>
        public HomeView() {
            // Only loads the XAML. This placeholder page has no other logic.
            InitializeComponent();
        }
    }
}
