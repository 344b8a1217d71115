/*
 * Pages DC logon events from the server using a shared filter. Each page is turned into CSV text
 * and appended to one file, and the loop stops at an empty or short page.
 */
using System.IO;
using System.Linq;
using Lanletec.Core.Interchange.Events;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using NLog;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class ExportDcLogonEventsTask : TaskBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IServerManager _serverManager;
        private readonly LogonEventsFilter _filter;
        private readonly IExportManager _exportManager;

        public ExportDcLogonEventsTask(IServerManager serverManager, LogonEventsFilter filter, IExportManager exportManager,  string path)
        {
            Logger.Debug("Created ExportDcLogonEventsTask");
            _serverManager = serverManager;
            _filter = filter;
            _exportManager = exportManager;
            Path = path;
        }

        protected override void ExecuteImlp()
        {
            // Starts from an empty file. File.Delete does nothing when the file is absent, and
            // AppendAllText below creates it again.
            File.Delete(Path);
            while (true)
            {
                var logon = _serverManager.GetDcLogonEvents(_filter).ToList();
                // The second argument is true only while Skip is 0, so it is set for the first
                // page only when paging starts at zero.
                var csv = _exportManager.ExportAll(logon, _filter.Skip == 0);
                File.AppendAllText(Path, csv);

                if (!logon.Any())
                {
                    break;
                }

                // Example with Take 100 and 250 matching events: pages of 100, 100 and then 50
                // arrive, and 50 % 100 is nonzero, so the loop ends. With exactly 200 events, a
                // third, empty page is fetched and appended before the loop breaks. A Take of 0
                // makes this modulo throw.
                if (logon.Count % _filter.Take != 0)
                {
                    break;
                }

                // Changes the caller's filter object in place, so its Skip stays advanced after
                // the export.
                _filter.Skip += _filter.Take;
            }
        }

        public string Path { get; private set; }
    }
}
