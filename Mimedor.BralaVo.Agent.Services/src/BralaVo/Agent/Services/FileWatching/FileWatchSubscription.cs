/*
 * Groups watch criteria under a name, and that name alone is its identity.
 */
using System;
using System.Collections.Generic;

namespace Mimedor.BralaVo.Agent.Services.FileWatching
{
    public class FileWatchSubscription
    {
        public FileWatchSubscription(string name, params WatchCriteria[] criteria)
        {
            // A null name throws at once, so GetHashCode and Equals can rely on Name being set.
            Name = name ?? throw new ArgumentNullException(nameof(name));
            Criteria = new List<WatchCriteria>(criteria);
        }

        public string Name { get; }

        public List<WatchCriteria> Criteria { get; }

        public override int GetHashCode()
        {
            return Name.GetHashCode();
        }

        /// <summary>
        /// Criteria play no part here: two subscriptions with the name "logs" but different paths
        /// are equal and hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj is FileWatchSubscription other &&
                   Name == other.Name;
        }
    }
}
