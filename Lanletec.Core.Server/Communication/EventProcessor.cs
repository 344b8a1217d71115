using System;
using System.Linq;
using System.Runtime.Caching;
using NLog;
using Lanletec.Core.Common;
using Lanletec.Core.Internal;
using Lanletec.Core.Internal.Managers;
using Lanletec.Core.Internal.Events;
using Lanletec.Core.Server.Communication.Access;
using Lanletec.Core.Server.Communication.Logons;

namespace Lanletec.Core.Server.Communication
{
    public class EventProcessor : IEventProcessor
    {
        #region Fields

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IObjectAccessProcessor _accessProcessor;
        private readonly IDcLogonsProcessor _dcLogonsProcessor;
        private readonly IExportManager _exportManager;

        private readonly MemoryCacheWrapper<string, EventBase> _mergeCache;
        private readonly ISettingsManager _settingManager;

        
        #endregion

        #region Constructors

        public EventProcessor(IDcLogonsProcessor dcLogonsProcessor,
                              IObjectAccessProcessor accessProcessor,
                              ISettingsManager settingManager, IExportManager exportManager)
        {
            _dcLogonsProcessor = dcLogonsProcessor;
            _accessProcessor = accessProcessor;
            _settingManager = settingManager;
            _exportManager = exportManager;

            // Entries expire the merge time plus the longest collector interval after their last
            // access, so a repeat read on the next pass still finds its event, and so does a
            // dropped repeat read again there (the sync time stays on the last stored event).
            _mergeCache = new MemoryCacheWrapper<string, EventBase>("events merge cache") { CacheItemPolicy = new CacheItemPolicy
                             
                                 {SlidingExpiration = _settingManager.CommonCollectorsSettings.MergeTime + _settingManager.Collectors.Max(x => x.Interval)
                             }
            };

            Logger.Debug("Common settings {0}", _settingManager.CommonCollectorsSettings);
        }

        #endregion

        #region IEventProcessor

        public bool Process(EventBase message)
        {
            Logger.Trace("Merge cache size {0}", _mergeCache.Count);
            // The dynamic cast picks the ProcessImpl overload for the runtime type; an event type
            // with no matching overload throws a runtime binder exception.
            return ProcessImpl((dynamic)message);
        }

        #endregion

        #region Private Mermbers

        private bool ProcessImpl(DcLogonEvent message)
        {
            // Short-circuit: a merged duplicate never reaches the logon processor.
            return CheckEvent(message) && _dcLogonsProcessor.Process(message);
        }

        private bool ProcessImpl(ObjectAccessEvent message)
        {
            return CheckEvent(message) && _accessProcessor.Process(message);
        }
        
        private bool CheckEvent<T>(T message) where T : EventBase
        {
            var mergeTime = _settingManager.CommonCollectorsSettings.MergeTime;

            // A zero or negative merge time turns merging off.
            if (mergeTime.TotalSeconds > 0 && !CheckMergeTime(message, mergeTime))
            {
                return false;
            }

            return true;
        }

        private bool CheckMergeTime<T>(T message, TimeSpan mergeTime) where T : EventBase
        {
            // The key is the event exported without its time, so events differing only in time
            // share a key.
            var key = _exportManager.Export(message, exclude: nameof(message.Time));
        
            EventBase mergeMessage;
            // Example: with a 5 s merge time, an event 3 s after a cached one is dropped; one 7 s
            // after is kept and replaces the cached entry. One not after it is a record read again
            // (e.g. its source deleted and added back under the same id) and is kept too.
            if(_mergeCache.TryGetValue(key, out mergeMessage) &&
               (mergeMessage != null && message.Time > mergeMessage.Time &&
                (message.Time - mergeMessage.Time) <= mergeTime))
            {
                Logger.Trace("Skipping merged event {0}", message);
                return false;
            }
            // Only kept events update the cache, so the window is measured from the last stored
            // event, not the last dropped one.
            _mergeCache.AddOrUpdate(key, message);
            return true;
        }
        #endregion
    }
}
