/*
 * Once loaded, either shows a welcome window or starts the license check; when the welcome window
 * is shown, the check waits until that window closes. Unloading closes any welcome window still
 * open.
 */
using System;
using System.Windows;
using FirstFloor.ModernUI.Windows.Controls;
using Lanletec.Core.Client.AdministrativeConsole.Tasks;
using Lanletec.Core.Internal.Managers;

namespace Lanletec.Core.Client.AdministrativeConsole.Views
{
    public partial class MainView
    {
        private EmptyModernWindow _dialog;

        public MainView()
        {
            InitializeComponent();

            Unloaded += OnUnloaded;
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // BeginInvoke defers this choice until the dispatcher has finished its current loading
            // work.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                var settings = IoC.Get<ISettingsManager>();
                // The null check keeps a second welcome window from opening; with one already
                // open, a repeated load goes straight to the license check.
                if ((settings.ShowWelcomeScreen) && (_dialog == null)) ShowWelcomeScreen();
                else StartCheckLicenseTask();
            }));
        }

        private void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            if (_dialog != null)
            {
                _dialog.Close();
                _dialog = null;
            }
        }

        private void ShowWelcomeScreen()
        {
            var content = new WelcomeScreenView();
            _dialog = new EmptyModernWindow {Content = content, Width = 700, Height = 380};
            _dialog.OnClose += (sender, args) =>
                {
                    StartCheckLicenseTask();
                };
            _dialog.Show();
        }

        private void StartCheckLicenseTask()
        {
            var taskManager = IoC.Get<ITaskManager>();
            taskManager.RunTask<CheckLicenseTask>();
        }
    }
}
