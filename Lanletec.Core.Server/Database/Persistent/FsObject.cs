/*
 * File-system object row whose fields match the FileSystemObjectsConfiguration columns created by
 * the first migration: where the object lives, its state, last verification time, audit rights and
 * error text.
 */
using System;
using Lanletec.Core.Interchange;
using Lanletec.Core.Interchange.Configuration;

namespace Lanletec.Core.Server.Database.Persistent
{
    public class FsObject
    {
        public long Id { get; set; }

        public DateTime Verified { get; set; }

        public ObjectTypes Type { get; set; }

        public string  Server { get; set; }

        public string  Path { get; set; }

        public string  LocalPath { get; set; }

        public FsObjectStates State { get; set; }

        public string  ErrorMessage { get; set; }

        public int AuditRights { get; set; }
    }
}
