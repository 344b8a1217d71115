/*
 * Holds Kerberos TGT request events in an in-memory cache keyed by account name and source IP
 * until a matching service ticket request claims them. Push stores or replaces an entry, and Pop
 * reads and removes one in a single call. Entries left unclaimed expire after one minute without
 * access.
 */
namespace Lanletec.Core.Server.EventCollectors
{
    using System;
    using System.Collections.Concurrent;
    using System.Runtime.Caching;
    using Lanletec.Core.Common;

    /// <summary>
    /// Cache key made of account name and source IP; ToString renders both fields.
    /// </summary>
    struct TgtKey
    {
        public TgtKey(string accountName, string sourceComputerIp)
        {
            AccountName = accountName;
            SourceComputerIp = sourceComputerIp;
        }

        public string AccountName { get; set; }

        public string SourceComputerIp { get; set; }

        public override string ToString()
        {
            return string.Format("AccountName: {0}, SourceComputerIp: {1}", AccountName, SourceComputerIp);
        }
    }

    public class TgtEventsBag
    {
        private readonly MemoryCacheWrapper<TgtKey, EventModel> _tgtEventsBag;

        public TgtEventsBag()
        {
            // A sliding expiration of one minute limits how long unmatched TGTs stay. The
            // collector's own 10 second window is narrower, so expiry only clears leftovers.
            _tgtEventsBag = new MemoryCacheWrapper<TgtKey, EventModel>("TgtEventsBag", null)
            {
                CacheItemPolicy = new CacheItemPolicy
                {
                    SlidingExpiration = TimeSpan.FromMinutes(1)
                }
            };
        }

        public bool IsEmpty()
        {
            return _tgtEventsBag.Count == 0;
        }

        public void Push(EventModel eventModel)
        {
            _tgtEventsBag.AddOrUpdate(new TgtKey(eventModel.AccountName, eventModel.SourceComputerIp), eventModel);
        }

        /// <summary>
        /// Removes the entry whether or not it was found, so a key is matched at most once. The
        /// collector treats a null result as no match.
        /// </summary>
        public EventModel Pop(string accountName, string sourceComputerIp)
        {
            var ticket = new TgtKey(accountName, sourceComputerIp);
            EventModel eventModel;
            _tgtEventsBag.TryGetValue(ticket, out eventModel);
            _tgtEventsBag.Remove(ticket);

            return eventModel;
        }
    }
}
