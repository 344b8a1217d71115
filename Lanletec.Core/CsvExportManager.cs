/*
 * Turns objects into comma-separated text by reading the public properties of the static type T
 * through reflection. The header and every row walk the same property list with the same include
 * and exclude filter, so names and values stay in matching column order. Each row and the header
 * end with a line break after their trailing comma is removed, and each value is formatted by
 * MakeValueCsvFriendly. ExportAllToFile writes the same text straight to a file, one append per
 * line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Lanletec.Core.Internal.Managers;
using System.Reflection;

namespace Lanletec.Core
{
	public class CsvExportManager : IExportManager
	{
		public String ExportAll<T>(IEnumerable<T> items, Boolean addHeaders = true, String[] include = null, String[] exclude = null)
		{
			var result = new StringBuilder();

			if (addHeaders)
			{
				result.Append(GetHeader<T>(include, exclude));
			}

			for (int i = 0; i < items.Count(); i++)
			{
				result.Append(Export<T>(items.ElementAt(i), include, exclude));
			}

			return result.ToString();
		}

		public void ExportAllToFile<T>(IEnumerable<T> items, String path, Boolean addHeaders = true, String[] include = null, String[] exclude = null)
		{
			// Later writes only append, so the file is cleared first and output never mixes with
			// older content.
			File.Delete(path);

			if (addHeaders)
			{
				File.AppendAllText(path, GetHeader<T>(include, exclude));
			}

			for (int i = 0; i < items.Count(); i++)
			{
				File.AppendAllText(path, Export<T>(items.ElementAt(i), include, exclude));
			}
		}

		/// <summary>
		/// Writes an optional header and then exactly one row for the single item.
		/// </summary>
		public String Export<T>(T item, Boolean addHeaders = true, String[] include = null, String[] exclude = null)
		{
			var result = new StringBuilder();

			if (addHeaders)
			{
				result.Append(GetHeader<T>(include, exclude));
			}

			result.Append(Export<T>(item, include, exclude));

			return result.ToString();
		}

		public String Export<T>(T element, String[] include, String[] exclude)
		{
			var result = new StringBuilder();

			PropertyInfo[] arrPi = typeof(T).GetProperties();

			foreach (PropertyInfo pi in arrPi)
			{
				// Exclusion wins over inclusion: with include {A,B} and exclude {B}, only A is
				// written.
				if ((exclude == null || !exclude.Contains(pi.Name)) && (include == null || include.Contains(pi.Name)))
				{
					Object value = pi.GetValue(element, null);
					result.Append(MakeValueCsvFriendly(value)).Append(",");
				}
			}

			// Drops the trailing comma; when no property passes the filter, the line is left
			// empty.
			if (result.Length > 0) result.Remove(result.Length - 1, 1);
			result.AppendLine();

			return result.ToString();
		}

		private String GetHeader<T>(String[] include, String[] exclude)
		{
			var result = new StringBuilder();

			PropertyInfo[] arrPi = typeof(T).GetProperties();

			foreach (PropertyInfo pi in arrPi)
			{
				if ((exclude == null || !exclude.Contains(pi.Name)) && (include == null || include.Contains(pi.Name)))
				{
					result.Append(pi.Name).Append(",");
				}
			}

			if (result.Length > 0) result.Remove(result.Length - 1, 1);
			result.AppendLine();

			return result.ToString();
		}

		private String MakeValueCsvFriendly(Object value)
		{
			if (value == null) return "";

			// SQL types that report IsNull become an empty cell, the same as a plain null.
			if (value is System.Data.SqlTypes.INullable && ((System.Data.SqlTypes.INullable)value).IsNull) return "";

			if (value is System.DateTime)
			{
				// A value whose time of day is exactly midnight prints its date alone, without a
				// time part.
				if (((System.DateTime)value).TimeOfDay.TotalSeconds <= 0) return ((DateTime)value).ToString("yyyy-MM-dd");
				return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss");
			}

			String output = value.ToString();

			// Values with commas, quotes or line breaks are wrapped in quotes and inner quotes
			// doubled, e.g. a"b becomes "a""b".
			if (output.Contains(",") || output.Contains("\"") || output.Contains("\n") || output.Contains("\r"))
				output = '"' + output.Replace("\"", "\"\"") + '"';

			return output;
		}
	}
}
