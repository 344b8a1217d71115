/*
 * Exports object-access events that match a filter to a CSV file, one page at a time. The file is
 * deleted first. Each page is then fetched with the filter's Skip and Take, converted, and
 * appended, and a header is written only for the first page. Successful is set only when the loop
 * finishes without an exception.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NLog;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using Lanletec.Core.Common;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.Events;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
	public class ExportObjectAccessEventsTask : TaskBase
	{
		private readonly IServerManager _serverManager;
		private readonly AccessEventsFilter _filter;
		private readonly IExportManager _exportManager;
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public ExportObjectAccessEventsTask(IServerManager serverManager, AccessEventsFilter filter, IExportManager exportManager, string path)
		{
			Logger.Debug("Created ExportObjectAccessEventsTask");
			_serverManager = serverManager;
			_filter = filter;
			_exportManager = exportManager;
			Path = path;
		}

		protected override void ExecuteImlp()
		{
			File.Delete(Path);

			ObjectAccessEvent props = null;
			List<ObjectAccessEvent> events;
			while (true)
			{
				events = _serverManager.GetObjectAccessEvents(_filter).ToList();
				var csv = _exportManager.ExportAll(events, _filter.Skip == 0, null,
												   Common.Utils.GetName(() => props.Type),
												   Common.Utils.GetName(() => ObjectAccessEvent.Rights));
				File.AppendAllText(Path, csv);
				// A short page ends the loop. With Take 100, pages of 100, 100 and 37 stop after
				// the third. An exactly full last page needs one more fetch, which returns empty.
				if (!events.Any() || events.Count() % _filter.Take != 0)
				{
					break;
				}

				// Skip advances on the caller's filter object itself.
				_filter.Skip += _filter.Take;
			}

			Successful = true;
		}

		public string Path { get; private set; }

		public bool Successful { get; private set; }
	}
}
