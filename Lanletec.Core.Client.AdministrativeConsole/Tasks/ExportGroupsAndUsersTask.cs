/*
 * Turns directory object reports into flat rows and writes them to Path as one CSV file.
 * ExecuteImlp first decides which columns to leave out. It then fills rows per report through the
 * two Fill methods, which build each row with GetModel, and passes the rows and the removed column
 * names to the export manager. Removed columns are named by ExportModel property names as strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using Lanletec.Core.Interchange.AD;
using Lanletec.Core.Interchange.Reports;
using Type = Lanletec.Core.Interchange.Reports.Type;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
	/// <summary>
	/// One CSV row. Every value is a string, so an empty string can mark an unset date or a zero
	/// count.
	/// </summary>
	internal class ExportModel
	{
		public string ReportName { get; set; }
		public string GroupsSet { get; set; }
		public string Domain { get; set; }
		public string Name { get; set; }
		public string DistinguishedName { get; set; }
		public string WhenChanged { get; set; }
		public string LastLogonTimeStamp { get; set; }
		public string BadPasswordTime { get; set; }
		public string BadPwdCount { get; set; }
	}

	/// <summary>
	/// Writes one or more directory reports into a single CSV file, dropping columns that hold no
	/// data.
	/// </summary>
	internal class ExportGroupsAndUsersTask : TaskBase
	{
		private readonly IEnumerable<AdObjectsReport> _reports;
		private readonly IExportManager _exportManager;

		/// <summary>
		/// The file at this path is deleted and rewritten on each run.
		/// </summary>
		public string Path { get; set; }

		public ExportGroupsAndUsersTask(IEnumerable<AdObjectsReport> reports, IExportManager exportManager, string path)
		{
			Path = path;
			_reports = reports;
			_exportManager = exportManager;
		}

		protected override void ExecuteImlp()
		{
			// The file is rebuilt on every run, because the text below is appended.
			File.Delete(Path);
			var adObjects = new List<ExportModel>();
			var removals = new List<string>();

			// A column is dropped only when no report lists that attribute at all.
			if (_reports.All(x => !x.AttributeNames.Contains("WhenChanged")))
			{
				removals.Add("WhenChanged");
			}

            if (_reports.All(x => !x.AttributeNames.Contains("LastLogonTimeStamp")))
			{
				removals.Add("LastLogonTimeStamp");
			}

            if (_reports.All(x => !x.AttributeNames.Contains("BadPasswordTime")))
			{
				removals.Add("BadPasswordTime");
			}

            if (_reports.All(x => !x.AttributeNames.Contains("BadPwdCount")))
			{
				removals.Add("BadPwdCount");
			}

			// Rows follow report order and item order, so the rows of each report appear together.
			foreach (var report in _reports)
			{
				switch (report.Type)
				{
					case Type.Flat:
						// The cast assumes Type matches the concrete report class, and a mismatch
						// throws InvalidCastException.
						FillFromFlatReports((AdObjectsFlatReport)report, adObjects);
						break;
					case Type.Categorized:
						FillFromCategorizedReports((AdObjectsCategorizedReport)report, adObjects);
						break;
					default:
						// This exception is not caught, so the run stops after the file has
						// already been deleted.
						throw new ArgumentOutOfRangeException();
				}

			}

			// With a single report the report name column adds nothing, and a flat report has no
			// category for GroupsSet.
			if (_reports.Count() == 1)
			{
				removals.Add("ReportName");
				if (_reports.First().Type == Type.Flat)
				{
					removals.Add("GroupsSet");
				}
			}
			// True asks for a header row, and the removals array lists the columns to leave out.
			var csv = _exportManager.ExportAll(adObjects, true, null, removals.ToArray());
			File.AppendAllText(Path, csv);
		}

		/// <summary>
		/// Rows from a flat report leave GroupsSet null.
		/// </summary>
		private void FillFromFlatReports(AdObjectsFlatReport report, ICollection<ExportModel> result)
		{
			foreach (var adObject in report.Items)
			{
				var model = GetModel(adObject);
				model.ReportName = report.Name;
				result.Add(model);
			}
		}

		/// <summary>
		/// An object listed under two categories yields two rows, one per category name.
		/// </summary>
		private void FillFromCategorizedReports(AdObjectsCategorizedReport report, ICollection<ExportModel> result)
		{
			foreach (var category in report.Categories)
			{
				foreach (var adObject in category.Items)
				{
					var model = GetModel(adObject);
					model.GroupsSet = category.Name;
					model.ReportName = report.Name;
					result.Add(model);
				}
			}
		}

		/// <summary>
		/// An unset date, meaning default(DateTime), becomes an empty string, and so does a
		/// BadPwdCount of 0. For example, a count of 3 gives "3" and 0 gives "". Dates use the
		/// current culture, so the text depends on the machine's settings.
		/// </summary>
		private ExportModel GetModel(AdObjectBase adObject)
		{
			var result = new ExportModel
			{
				Domain = adObject.Domain,
				Name = adObject.Name,
				DistinguishedName = adObject.DistinguishedName,
				WhenChanged = adObject.WhenChanged == default(DateTime)
					? ""
					: adObject.WhenChanged.ToString(CultureInfo.CurrentCulture),
			};

			// Objects that are not a User leave LastLogonTimeStamp, BadPasswordTime and
			// BadPwdCount null.
			var user = adObject as User;
			if (user != null)
			{
				result.LastLogonTimeStamp = user.LastLogonTimeStamp == default(DateTime)
					? ""
					: user.LastLogonTimeStamp.ToString(CultureInfo.CurrentCulture);

				result.BadPasswordTime = user.BadPasswordTime == default(DateTime)
					? ""
					: user.BadPasswordTime.ToString(CultureInfo.CurrentCulture);

				result.BadPwdCount = user.BadPwdCount == 0
					? ""
					: user.BadPwdCount.ToString(CultureInfo.CurrentCulture);
			}

			return result;
		}
	}
}
