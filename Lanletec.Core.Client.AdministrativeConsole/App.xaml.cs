/*
 * Static constructor runs once, before any App instance exists. It logs any unhandled exception in
 * the process and makes WPF elements format dates and numbers using the user's current culture.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using NLog;

namespace Lanletec.Core.Client.AdministrativeConsole
{
    public partial class App : Application
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        static App()
        {
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof(FrameworkElement), new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag)));
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // The as cast yields null when the thrown object is not an Exception.
            Logger.Error(e.ExceptionObject as Exception, "Application critical error");
        }
    }
}
