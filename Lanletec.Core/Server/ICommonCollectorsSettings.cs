/*
 * Read-only contract exposing a single merge time setting.
 */
using System;

namespace Lanletec.Core.Server
{
    public interface ICommonCollectorsSettings
    {
        TimeSpan MergeTime { get;  }

    }
}
