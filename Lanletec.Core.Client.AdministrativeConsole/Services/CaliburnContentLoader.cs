/*
 * Loads Modern UI page content and wires it to a Caliburn.Micro view model. The located view model
 * gets query-string values copied onto matching properties, is subscribed to the event aggregator
 * from IoC, and is then bound to the view. UnbindContent undoes only the subscription, so pairing
 * it with BindContent on the same view releases the view model from the aggregator.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Web;
using System.Windows;
using Caliburn.Micro;
using FirstFloor.ModernUI.Windows;
using Lanletec.Core.Common;
using Lanletec.Core.Internal.EventAggregator;
using IEventAggregator = Lanletec.Core.Internal.EventAggregator.IEventAggregator;

namespace Lanletec.Core.Client.AdministrativeConsole.Services
{
	public class CaliburnContentLoader : DefaultContentLoader
	{
		protected override object LoadContent(Uri uri)
		{
			var content = base.LoadContent(uri);
			if (content != null)
			{
				BindContent(content, uri);
			}

			return content;
		}

		/// <summary>
		/// Returns the view model when one is found, otherwise the content unchanged. URI values
		/// are set before Subscribe and Bind, so the bindings already see them.
		/// </summary>
		public static object BindContent(object content, Uri uri = null)
		{
			var vm = ViewModelLocator.LocateForView(content);
			
			if (vm == null)
			{
				return content;
			}

			if (uri != null)
			{
				SetModelParameters(vm, uri);
			}

			IoC.Get<IEventAggregator>().Subscribe(vm);
			if (content is DependencyObject)
			{
				ViewModelBinder.Bind(vm, content as DependencyObject, null);
			}

			return vm;
		}

		private static void SetModelParameters(object vm, Uri uri)
		{
			int qmPos = uri.OriginalString.IndexOf("?", StringComparison.Ordinal);
			if (qmPos == -1)
			{
				return;
			}

			// The '?' is kept, and ParseQueryString skips it: "Page.xaml?Id=5" gives "?Id=5",
			// which parses to key Id with value "5".
			string parameters = uri.OriginalString.Remove(0, qmPos);
			NameValueCollection queryParameters = HttpUtility.ParseQueryString(parameters);
			foreach (string parameterName in queryParameters.AllKeys)
			{
				// Keys that have no public property of that name are ignored, and each value is
				// converted to the property's type before it is assigned.
				PropertyInfo property = vm.GetType().GetProperty(parameterName);
				if (property != null)
				{
					property.SetValue(vm, Common.Utils.Convert(property.PropertyType, queryParameters[parameterName]), null);
				}
			}
		}

		public static void UnbindContent(object content)
		{
			if (content == null)
			{
				return;
			}

			var vm = ViewModelLocator.LocateForView(content);

			if (vm == null)
			{
				return;
			}

			IoC.Get<IEventAggregator>().Unsubscribe(vm);
		}
	}
}
