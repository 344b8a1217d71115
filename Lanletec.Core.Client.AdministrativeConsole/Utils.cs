/*
 * Helpers for the console's WPF layer: converting GDI colors to WPF colors, walking the visual
 * tree, and restarting the console with elevation when the process is not an administrator.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Drawing;
using NLog;
using Lanletec.Core.Common;
using Lanletec.Core.Internal.UiManager;

namespace Lanletec.Core.Client.AdministrativeConsole {
	public class Utils {
		public static System.Windows.Media.Color ColorFromDrawingColor(System.Drawing.Color clr) {
			return System.Windows.Media.Color.FromArgb(clr.A, clr.R, clr.G, clr.B);
		}

		/// <summary>
		/// This is a lazy depth-first walk. Each matching child is yielded before its own
		/// descendants, and a null root yields nothing.
		/// </summary>
		public static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj)
										where T : DependencyObject {
			if (depObj != null) {
				for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++) {
					var child = VisualTreeHelper.GetChild(depObj, i);
					if (child != null && child is T)
						yield return (T)child;

					foreach (T childOfChild in FindVisualChildren<T>(child)) {
						yield return childOfChild;
					}

				}
			}
		}

		public static void CheckPermissions() {
			// When the process is not elevated, the user is prompted, and RestartApp runs as the
			// prompt's callback.
			if (!PrivilegesHelper.IsAdministrator())
				IoC.Get<IUiManager>().ShowPrompt("The requested operation requires elevation. Do you want to restart the console with administrative permissions?", RestartApp);
		}

		public static void RestartApp() {
			try {
				var fileName = Process.GetCurrentProcess().MainModule.FileName;
				var startInfo = new ProcessStartInfo(fileName) { Verb = "runas" };
				Process.Start(startInfo);
			}
			catch (Exception e) {
				Logger.Error(e, "Can't restart console");
			}
			// Shutdown runs even when the start fails, for example when the user declines the
			// elevation prompt, so this instance exits either way.
			Application.Current.Shutdown();
		}

		private static readonly Logger Logger = NLog.LogManager.GetCurrentClassLogger();
	}
}
