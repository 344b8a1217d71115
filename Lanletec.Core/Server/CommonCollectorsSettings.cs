/*
 * Holds one merge time, set in the constructor and exposed through ICommonCollectorsSettings.
 */
using System;

namespace Lanletec.Core.Server
{
    public class CommonCollectorsSettings : ICommonCollectorsSettings
    {
        public CommonCollectorsSettings(TimeSpan mergeTime)
        {
            MergeTime = mergeTime;
        }

        public TimeSpan MergeTime { get; private set; }

        public override string ToString()
        {
            // Uses TimeSpan's default format, e.g. "merge time: 00:05:00".
            return string.Format("merge time: {0}", MergeTime);
        }
    }
}
