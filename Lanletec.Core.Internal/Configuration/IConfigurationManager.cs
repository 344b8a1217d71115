/*
 * Reads file-system object settings page by page through skip and take, counts them with the same
 * filters, adds or deletes them by id, and gets or sets named string values.
 */
using System.Collections.Generic;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.Configuration;

namespace Lanletec.Core.Internal.Configuration
{
    #region Usings

    #endregion

    /// <summary>
    ///     The ConfigurationManager interface.
    /// </summary>
    public interface IConfigurationManager
    {
        /// <summary>
        /// Here take defaults to 100, while IDatabaseManager.GetFsObjects defaults to int.MaxValue.
        /// </summary>
        IEnumerable<FsObject> GetFsObjects(string server = null, string path = null, ObjectTypes? type = null,
            string localpath = null, FsObjectStates? state = null, int skip = 0, int take = 100);

        void AddFsObject(long id, string server, string path, string localPath, ObjectTypes type, int auditRights);

        void DeleteFsObject(long id);

        long GetFsObjectsCount(string server, string path, ObjectTypes? type, string localpath, FsObjectStates? state);


        string Get(string name);
        void Add(string name, string value);
    }
}
