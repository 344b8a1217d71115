/*
 * Pages, counts, adds and deletes file system objects held by the configuration manager, for
 * authenticated users. The list and count actions take the same optional filters from the query
 * string, and any filter left out is passed as null. A client can therefore page with skip and
 * take, and ask count for the total under the same filters.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Web.Http;
using Lanletec.Core.Interchange;
using Lanletec.Core.Internal.Configuration;
using NLog;
using Lanletec.Core.Interchange.Configuration;

namespace Lanletec.Core.Server.Administration.Controllers
{
    public class FsConfigurationController : ApiController
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly IConfigurationManager _configurationManager;

        public FsConfigurationController(IConfigurationManager configurationManager)
        {
            _configurationManager = configurationManager;
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public IEnumerable<FsObject> Get(string server = null, string path=null, string localpath=null, ObjectTypes? type = null, FsObjectStates? state=null, int skip = 0, int take = 100)
        {
            Logger.Debug("Get fs objects request");
            // The manager takes the filters in its own order, with type before localpath. With the
            // defaults, skip 0 and take 100 return the first 100 objects, and skip=100 returns the
            // next 100.
            return _configurationManager.GetFsObjects(server, path, type, localpath, state, skip, take);
        }

        [AuthorizeVerifiedUsers]
        [ActionName("count")]
        public long GetCount(string server = null, string path = null, string localpath = null, ObjectTypes? type = null, FsObjectStates? state=null)
        {
            Logger.Debug("Get fs objects count request");
            return _configurationManager.GetFsObjectsCount(server, path, type, localpath, state);
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public void Post(long id, string server, string path, string localPath, ObjectTypes type, int auditRights)
        {
            Logger.Debug("Add or update fs object request");
            _configurationManager.AddFsObject(id, server,path,localPath,type,auditRights);
        }

        [AuthorizeVerifiedUsers]
        [ActionName("DefaultAction")]
        public void Delete(long id)
        {
            Logger.Debug("Delete fs object request");
            _configurationManager.DeleteFsObject(id);
        }
    }
}
