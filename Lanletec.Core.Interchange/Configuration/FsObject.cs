/*
 * Record of one tracked file system path: server, path and local path, file or folder type, last
 * verification time, check state with any error message, and audit rights held as an integer.
 */
using System;

namespace Lanletec.Core.Interchange.Configuration
{
    public enum FsObjectStates
    {
        /// <summary>
        /// None is value 0, so a new FsObject has State None until it is set.
        /// </summary>
        None,
        Verified,
        Error,
        // The name the callers use for the same state.
        Failed = Error
    }

    public class FsObject
    {
        public long Id { get; set; }

        public DateTime Verified { get; set; }

        public ObjectTypes Type { get; set; }

        public String Server { get; set; }

        public String Path { get; set; }

        public String LocalPath { get; set; }

        public FsObjectStates State { get; set; }

        public String ErrorMessage { get; set; }

        public int AuditRights { get; set; }
    }
}
