// Stand-in for System.Diagnostics.Eventing.Reader (Windows event log reading), which Mono lacks.
// Only the members this program calls are here.
namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1,
        FilePath = 2
    }

    /// <summary>
    /// A query over one log: its path, how the path is meant, the XPath filter, and the session
    /// that names the computer to read from.
    /// </summary>
    public class EventLogQuery
    {
        public EventLogQuery(string path, PathType pathType, string query)
        {
            Path = path;
            ThePathType = pathType;
            Query = query;
        }

        public string Path { get; private set; }

        public PathType ThePathType { get; private set; }

        public string Query { get; private set; }

        public EventLogSession Session { get; set; }
    }
}
