/*
 * Turns a UNC path into the local path on the sharing host by querying that host's shares over
 * WMI, then checks that the security descriptor of the original path can be read. The two steps
 * report separately: a resolve failure ends the task with the exception message in Error, while an
 * access failure keeps LocalPath and sets a fixed message.
 */
using System;
using System.IO;
using System.Management;
using Lanletec.Core.Interchange;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Tasks;
using NLog;

namespace Lanletec.Core.Client.AdministrativeConsole.Tasks
{
    public class ResolveNetworkPathTask : TaskBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly string _path;
        private readonly ObjectTypes _objectType;

        public ResolveNetworkPathTask(string path, ObjectTypes objectType)
        {
            _path = path;
            _objectType = objectType;
        }

        public string LocalPath { get; set; }

        public string Error { get; set; }

        protected override void ExecuteImlp()
        {
            try
            {
                LocalPath = GetPath(_path);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to resolve path '{0}'", _path);
                Error = ex.Message;
                return;
            }

            try
            {
                if (_objectType == ObjectTypes.Folder)
                {
                    // The descriptor is read only as a probe; its value is discarded and only an
                    // exception matters.
                    Directory.GetAccessControl(_path);
                }
                else if (_objectType == ObjectTypes.File)
                {
                    File.GetAccessControl(_path);
                }
                else
                {
                    // Any other object type is rejected here and caught below, so Error gets the
                    // generic access message.
                    throw new Exception("Unsupported object type");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to get access to {0}", _path);
                Error = $"Unable to get access to {_path}";
            }
        }

        public string GetPath(string uncPath)
        {
            // Removes every double backslash, not only the leading one; the split below also drops
            // empty segments.
            uncPath = uncPath.Replace("\\\\", "");
            var values = uncPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
            // At least a host and a share name are needed, so a path of just "\\srv" throws.
            if (values.Length < 2)
            {
                throw new Exception("Invalid UNC path");
            }

            var scope = new ManagementScope(@"\\" + values[0] + @"\root\cimv2");
            // Single quotes in the share name are escaped with a backslash so the WQL string
            // literal stays closed.
            var shareName = values[1].Replace("'", "\\'");
            var query = new SelectQuery("Select * From Win32_Share Where Name = '" + shareName + "'");
            var sharePath = string.Empty;

            using (var data = new ManagementObjectSearcher(scope, query))
            using (var shares = data.Get())
            {
                // If several shares match, the last one wins; if none match, sharePath stays
                // empty.
                foreach (var share in shares)
                {
                    sharePath = share["path"].ToString();
                    share.Dispose();
                }
            }

            if (values.Length > 2)
            {
                for (var i = 2; i < values.Length; i++)
                {
                    // Example: "\\srv\data\a\b" with share data at "D:\Data" gives "D:\Data\a\b".
                    // A share at "D:\" already ends in a separator, so it gives "D:\a\b".
                    sharePath = sharePath.EndsWith("\\") ? sharePath + values[i] : sharePath + "\\" + values[i];
                }
            }
            return sharePath;
        }

        /// <summary>
        /// A newer resolve cancels this one, so an older path's result never overwrites it.
        /// </summary>
        public override bool ShouldCancelTask(TaskBase task)
        {
            return task is ResolveNetworkPathTask;
        }
    }
}
