/*
 * When loaded, shows Licenses.html in the Licenses browser control.
 */
using System.IO;
using System.Reflection;
using System.Windows;

namespace Lanletec.Core.Client.AdministrativeConsole.Views
{
	public partial class ThirdPartyLicensesView
	{
		public ThirdPartyLicensesView()
		{
			InitializeComponent();

			Loaded += OnLoaded;
		}
		private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
		{
			// The page is found next to the executing assembly, so it must ship in that directory.
			string assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			Licenses.Navigate(assemblyDirectory + "\\Licenses.html");
		}
	}
}
