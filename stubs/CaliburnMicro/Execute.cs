// Stand-in for Caliburn.Micro's Execute (interface-thread dispatch and designer detection).
// Only the members this program calls are here.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Caliburn.Micro
{
    public static class Execute
    {
        private static bool _wpfLoaded;

        /// <summary>
        /// True only inside a XAML designer; false when WPF is not loaded (e.g. under Mono).
        /// </summary>
        public static bool InDesignMode
        {
            get { return IsWpfLoaded && WpfPlatform.InDesignMode(); }
        }

        /// <summary>
        /// Runs the action on the Application's dispatcher, waiting for it; runs it directly when
        /// there is no Application or the caller is already on that thread.
        /// </summary>
        public static void OnUIThread(Action action)
        {
            if (IsWpfLoaded)
            {
                WpfPlatform.OnUIThread(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Whether PresentationFramework is loaded (once loaded it stays so). WPF types are
        /// touched only when it is, so the non-WPF members work where WPF does not exist.
        /// </summary>
        internal static bool IsWpfLoaded
        {
            get
            {
                if (!_wpfLoaded)
                {
                    _wpfLoaded = AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework");
                }

                return _wpfLoaded;
            }
        }
    }

    /// <summary>
    /// The WPF calls behind Execute, kept apart so they are compiled only when WPF is loaded.
    /// </summary>
    internal static class WpfPlatform
    {
        public static bool InDesignMode()
        {
            return DesignerProperties.GetIsInDesignMode(new DependencyObject());
        }

        public static void OnUIThread(Action action)
        {
            var application = Application.Current;
            if (application == null || application.Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                application.Dispatcher.Invoke(action);
            }
        }
    }
}
