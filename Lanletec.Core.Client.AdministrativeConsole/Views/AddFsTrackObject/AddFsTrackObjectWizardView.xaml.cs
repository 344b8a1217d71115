/*
 * A two-page wizard for adding a file-system object. The first page collects a path and whether it
 * is a folder or a file, and the second configures it. Next copies the path and type forward, and
 * on the second page it applies the settings. Back and Next are re-evaluated after every page
 * change and whenever a TaskMessage arrives; messages are received only while the control is
 * loaded. Both pages are bound at construction and unbound on unload.
 */
using System.Windows;
using System.Windows.Controls;
using Lanletec.Core.Client.AdministrativeConsole.Services;
using Lanletec.Core.Client.AdministrativeConsole.ViewModels.AddFsTrackObject;
using Lanletec.Core.Internal.EventAggregator;
using Lanletec.Core.Internal.Messages;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.Configuration;

namespace Lanletec.Core.Client.AdministrativeConsole.Views.AddFsTrackObject
{
    /// <summary>
    /// Interaction logic for AddFsTrackObjectWizardView.xaml
    /// </summary>
    public partial class AddFsTrackObjectWizardView : UserControl, IHandler<TaskMessage>
    {
        /// <summary>
        /// Both pages are created once and reused, so what the user entered survives moving Back
        /// and Next.
        /// </summary>
        private readonly AddFsTrackObjectPathView _firstPage;
        private readonly ConfigureFsTrackObjectView _secondPage;

        public AddFsTrackObjectWizardView(FsObject selectedItem)
        {
            _firstPage = new AddFsTrackObjectPathView(selectedItem);
            _secondPage = new ConfigureFsTrackObjectView(selectedItem);

            // Binding here is paired with the UnbindContent calls in the Unloaded handler; keep
            // the two in step.
            CaliburnContentLoader.BindContent(_firstPage);
            CaliburnContentLoader.BindContent(_secondPage);

            InitializeComponent();

            Back.IsEnabled = false;
            Next.IsEnabled = false;
            ContentView.Content = _firstPage;

            // OnChangeScreen runs only on navigation or messages, so this handler keeps Next in
            // step with typing on the first page.
            _firstPage.Path.TextChanged += (sender, args) => Next.IsEnabled = !string.IsNullOrEmpty(_firstPage.Path.Text);

            // Subscribing on Loaded and unsubscribing on Unloaded limits Handle calls to the time
            // the control is shown.
            Loaded += (sender, args) => IoC.Get<IEventAggregator>().Subscribe(this);
            Unloaded += (sender, args) =>
                {
                    IoC.Get<IEventAggregator>().Unsubscribe(this);
                    CaliburnContentLoader.UnbindContent(_firstPage);
                    CaliburnContentLoader.UnbindContent(_secondPage);
                };
        }

        private void Back_OnClick(object sender, RoutedEventArgs e)
        {
            if (ContentView.Content == _secondPage)
            {
                ContentView.Content = _firstPage;
            }
            OnChangeScreen();
        }

        private void Next_OnClick(object sender, RoutedEventArgs e)
        {
            if (ContentView.Content == _firstPage)
            {
                // A null checkbox state counts as unchecked and gives File. Setting these before
                // the switch lets the second page hand them to its model once that model exists.
                _secondPage.ObjectType = _firstPage.Folder.IsChecked.GetValueOrDefault() ? ObjectTypes.Folder : ObjectTypes.File;
                _secondPage.Path = _firstPage.Path.Text;
                ContentView.Content = _secondPage;
            }
            else
            {
                // On the second page Next acts as apply and the wizard stays on that page.
                _secondPage.Apply();
            }
            OnChangeScreen();
        }
        private void OnChangeScreen()
        {
            Back.IsEnabled = ContentView.Content != _firstPage;

            if (ContentView.Content != _secondPage)
            {
                Next.IsEnabled = !string.IsNullOrEmpty(_firstPage.Path.Text);
                Next.Content = "next";
                return;
            }

            // All three must hold. For example, any non-empty Error disables Apply even when
            // Server and LocalPath are filled.
            Next.IsEnabled = string.IsNullOrEmpty(_secondPage.Error) 
                && !string.IsNullOrEmpty(_secondPage.Server)
                && !string.IsNullOrEmpty(_secondPage.LocalPath);

            Next.Content = "apply";
        }

        /// <summary>
        /// The second page's Error, Server and LocalPath are read only inside OnChangeScreen, so
        /// each TaskMessage refreshes the button state.
        /// </summary>
        public void Handle(TaskMessage message)
        {
            OnChangeScreen();
        }
    }
}
