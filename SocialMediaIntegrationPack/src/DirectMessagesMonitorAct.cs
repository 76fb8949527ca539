/*
 * Turns the direct message search into a monitor activity that reports each new message once. The
 * instance keeps the set of IDs it has already returned and its own creation time.
 * GetAdditionalFilters adds a predicate that excludes both, and AfterSearchComplete records each
 * batch's IDs once the query has run. The de-duplication holds only while the same instance serves
 * successive polls, because both values live in instance fields.
 */
using System;
using System.Collections.Generic;
using Microsoft.SystemCenter.Orchestrator.Integration;
using LinqToTwitter;
using System.Linq;
using System.Linq.Expressions;

namespace SocialMediaIntegrationPack
{
    /// <summary>
    /// Represents activity, which allows monitoring for the tweets with given criteria.
    /// </summary>
    [Activity("Direct Messages Monitor"), ActivityMonitor(Interval = 60)]
    public class DirectMessagesMonitorAct : GetDirectMessagesAct
    {
        /// <summary>
        /// Grows by every message ID this instance has returned and is never pruned.
        /// </summary>
        private readonly HashSet<ulong> idCache;
        private readonly DateTime startTime;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectMessagesMonitorAct" /> class.
        /// </summary>
        public DirectMessagesMonitorAct()
        {
            this.idCache = new HashSet<ulong>();
            // Messages created before the monitor started are skipped, so the first poll doesn't
            // report the existing history.
            this.startTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Gets the additional filters.
        /// </summary>
        /// <returns></returns>
        protected override IEnumerable<Expression<Func<DirectMessage, bool>>> GetAdditionalFilters()
        {
            // Keeps the base filters and appends this one; the ?? covers a base override that
            // returns null. The lambda captures this, so the ID cache's contents when the query
            // runs decide what is excluded.
            return (base.GetAdditionalFilters() ?? new List<Expression<Func<DirectMessage, bool>>>()).Concat(new List<Expression<Func<DirectMessage, bool>>>
                                                                                                        {
                                                                                                            dm => !this.idCache.Contains(dm.ID) && dm.CreatedAt.CompareTo(this.startTime) >= 0
                                                                                                        });
        }

        /// <summary>
        /// Callback which allows to process search results before returning.
        /// </summary>
        /// <param name="result">The result.</param>
        protected override void AfterSearchComplete(IQueryable<DirectMessage> result)
        {
            //add current results to the cache to avoid resending results
            result.ToList().ForEach(dm => this.idCache.Add(dm.ID));
        }
        
    }
}
