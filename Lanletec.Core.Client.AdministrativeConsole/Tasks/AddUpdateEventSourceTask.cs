/*
 * Creates or updates event sources so that each source's collectors match a given list. The names
 * string is split on ';'. Each name is looked up among the server's sources of the task's type and
 * created if it is absent. Collectors that are not in the list are then removed, and missing ones
 * are added. If adding a collector fails on a source that this run created, that source is removed
 * when it has no collectors left. The exception then ends the whole run, and its message is stored
 * in Error.
 */
using System;
using System.Linq;
using NLog;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using Lanletec.Core.Interchange.EventSources;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
	class AddUpdateEventSourceTask : TaskBase
	{
		private readonly string[] _collectors;
	    private readonly string _names;
	    private readonly IServerManager _serverManager;
	    private readonly EventSourceType _type;
		
		private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

		public AddUpdateEventSourceTask(IServerManager serverManager, string names, string[] collectors, EventSourceType type)
		{
			Logger.Debug("Created AddUpdateEventSourceTask");

			_serverManager = serverManager;
			_names = names;
			_collectors = collectors;
	        _type = type;
		}

		public string Error { get; set; }

		protected override void ExecuteImlp()
		{
			try
			{
				// For "PC1; ;PC2" the pieces trim to PC1, an empty string and PC2, and the empty
				// one is skipped.
				var sources = _names.Split(';');
				foreach (var source in sources)
				{
					var isSourceCreated = false;
					var sourceName = source.Trim();
					if(string.IsNullOrEmpty(sourceName))
						continue;

					var src = GetEventSource(sourceName);
					if (src == null)
					{
						src = _serverManager.AddEventSources(sourceName, _type);
						isSourceCreated = true;
					}

					// Removals run before additions. Collector names are compared exactly, with
					// case sensitivity, both here and in Except.
					var removedCollectorsIds = src.Collectors.Where(x => !_collectors.Contains(x.Name)).Select(c => c.Id).ToArray();
					foreach (var collectorId in removedCollectorsIds)
					{
						Logger.Debug("Trying to remove collector {0} from source {1}", collectorId, src.Name);
						_serverManager.RemoveEventCollector(src.Id, collectorId);
					}

					var collectorsToAdd = _collectors.Except(src.Collectors.Select(c => c.Name)).ToArray();
					foreach (var collector in collectorsToAdd)
					{
						Logger.Debug("Trying to add collector {0} to source {1}", collector, src.Name);
						try
						{
							_serverManager.AddEventCollector(src.Id, collector);
						}
						catch (Exception)
						{
							if (isSourceCreated)
								ClearEventSource(src.Id);

							// The rethrow reaches the outer catch, so the remaining names are not
							// processed.
							throw;
						}
					}
				}
			}
			catch (Exception e)
			{
				Error = e.Message;
			}
		}

		private void ClearEventSource(long id)
		{
			try
			{
				var eventSource = GetEventSource(id);
				if (eventSource != null && !eventSource.Collectors.Any())
				{
					_serverManager.RemoveEventSource(eventSource.Id);
				}
			}
			catch (Exception e)
			{
				Logger.Error(e, "Can't remove source '{0}'", id);
			}
		}

		private EventSource GetEventSource(long id)
		{
			var sources = _serverManager.GetSources();
			return sources.FirstOrDefault(x => x.Id == id);
		}

		private EventSource GetEventSource(string computer)
		{
			var sources = _serverManager.GetSources();
            // The name match ignores case, but the type must equal the task's type, so a
            // same-named source of another type counts as absent.
            return sources.FirstOrDefault(x => x.Name.Equals(computer, StringComparison.OrdinalIgnoreCase) && x.Type == _type);
		}
	}
}
