/*
 * Loads the settings control's layout defined in XAML; the class holds no logic beyond that.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using NLog;
using Lanletec.Core.Interchange;
using Window = System.Windows.Window;
using System.Diagnostics.CodeAnalysis;

namespace Lanletec.Core.Client.AdministrativeConsole.Views
{
    public partial class Settings : UserControl
    {
        public Settings()
        {
            InitializeComponent();
        }
    }
}
