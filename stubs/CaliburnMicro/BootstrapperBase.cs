// Stand-in for Caliburn.Micro's BootstrapperBase (application start-up and the root window).
// Only the members this program calls or overrides are here.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Caliburn.Micro
{
    public class BootstrapperBase
    {
        private readonly bool _useApplication;
        private bool _isInitialized;

        protected BootstrapperBase(bool useApplication = true)
        {
            _useApplication = useApplication;
        }

        /// <summary>
        /// Installs IoC.GetInstance, hooks Application.Startup to OnStartup (when useApplication
        /// and an Application exists) and runs Configure. Runs once.
        /// </summary>
        public void Initialize()
        {
            if (_isInitialized)
            {
                return;
            }

            _isInitialized = true;
            IoC.GetInstance = GetInstance;
            if (_useApplication && Execute.IsWpfLoaded)
            {
                HookApplication();
            }

            Configure();
        }

        protected virtual void Configure()
        {
        }

        protected virtual object GetInstance(Type serviceType, string key)
        {
            return Activator.CreateInstance(serviceType);
        }

        protected virtual IEnumerable<object> GetAllInstances(Type serviceType)
        {
            return new[] { Activator.CreateInstance(serviceType) };
        }

        protected virtual void BuildUp(object instance)
        {
        }

        protected virtual void OnStartup(object sender, StartupEventArgs e)
        {
        }

        /// <summary>
        /// Resolves the view model through IoC, creates its view by naming convention
        /// (X.ViewModels.FooViewModel -> X.Views.FooView, same assembly), binds them, shows the
        /// view as a window (wrapped in one unless it is a Window), sets the window properties
        /// named in settings (e.g. Title), activates a Screen and deactivates it when the window
        /// closes.
        /// </summary>
        protected void DisplayRootViewFor<TViewModel>(IDictionary<string, object> settings = null)
        {
            var modelType = typeof(TViewModel);
            var viewName = modelType.FullName.Replace(".ViewModels.", ".Views.");
            if (!viewName.EndsWith("ViewModel", StringComparison.Ordinal))
            {
                throw new InvalidOperationException("No view by convention for " + modelType.FullName);
            }

            viewName = viewName.Substring(0, viewName.Length - "Model".Length);
            var viewType = modelType.Assembly.GetType(viewName);
            if (viewType == null)
            {
                throw new InvalidOperationException("View not found: " + viewName);
            }

            var viewModel = IoC.GetInstance(modelType, null);
            var view = (UIElement)Activator.CreateInstance(viewType);
            ViewModelBinder.Bind(viewModel, view, null);

            var window = view as Window ?? new Window { Content = view };
            if (settings != null)
            {
                foreach (var setting in settings)
                {
                    var property = window.GetType().GetProperty(setting.Key);
                    if (property != null)
                    {
                        property.SetValue(window, setting.Value, null);
                    }
                }
            }

            var screen = viewModel as Screen;
            if (screen != null)
            {
                screen.Activate();
                window.Closed += (sender, e) => screen.Deactivate(true);
            }

            window.Show();
        }

        private void HookApplication()
        {
            var application = Application.Current;
            if (application != null)
            {
                application.Startup += OnStartup;
            }
        }
    }
}
