/*
 * Checks that DatabaseCacheDependencyHandler instances sharing one connection pass cache events to
 * each other through the database. An event notified on one server reaches the other servers'
 * local caches once, custom events reach only CustomEvent subscribers, and a repeated event hash
 * keeps a single stored row. Each handler's events are collected into lists, and Arrivals waits
 * for an id before counting, so the assertions allow for the polling delay.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Nolics.ORMapper.Base;
using Telerik.Caching;
using Telerik.DataAccess.AspnetProviders;
using Xunit;

namespace Telerik.DataAccess.Tests
{
    /// <summary>Two servers' handlers on the Tests database, polling every 100 ms.</summary>
    public class CacheTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own pair of handlers
        /// and empty lists.
        /// </summary>
        private readonly DatabaseCacheDependencyHandler serverA = new DatabaseCacheDependencyHandler(100, "Tests");
        private readonly DatabaseCacheDependencyHandler serverB = new DatabaseCacheDependencyHandler(100, "Tests");
        /// <summary>
        /// Duplicates are kept, so a count of 2 would show an event delivered twice.
        /// </summary>
        private readonly List<Guid> cacheA = new List<Guid>();
        private readonly List<Guid> cacheB = new List<Guid>();
        private readonly List<Guid> customB = new List<Guid>();

        public CacheTests()
        {
            // Each delegate locks its list, the same lock Count takes, since the handlers may
            // raise events off the test thread.
            serverA.LocalCacheNotified += delegate(object sender, ExecutedEventArgs e) { lock (cacheA) cacheA.Add(e.ItemID); };
            serverB.LocalCacheNotified += delegate(object sender, ExecutedEventArgs e) { lock (cacheB) cacheB.Add(e.ItemID); };
            serverB.CustomEvent += delegate(object sender, EventArgs e) { lock (customB) customB.Add(((ExecutedEventArgs)e).ItemID); };
        }

        /// <summary>How often the id is in the list once it has arrived, or after five seconds; then a few more polls.</summary>
        private static int Arrivals(List<Guid> seen, Guid id)
        {
            // Polls in 50 ms steps until the id shows up or 5000 ms pass. The extra 400 ms, four
            // polls at the 100 ms interval, gives a duplicate time to arrive before counting.
            for (int waited = 0; waited < 5000 && Count(seen, id) == 0; waited += 50)
                Thread.Sleep(50);
            Thread.Sleep(400);
            return Count(seen, id);
        }

        private static int Count(List<Guid> seen, Guid id)
        {
            lock (seen)
                return seen.FindAll(delegate(Guid g) { return g == id; }).Count;
        }

        [Fact]
        public void EventReachesTheOtherServerOnce()
        {
            // Server C polls first after a second, so its own event is written before it reads A's.
            DatabaseCacheDependencyHandler serverC = new DatabaseCacheDependencyHandler(1000, "Tests");
            List<Guid> cacheC = new List<Guid>();
            Guid id = Guid.NewGuid(), local = Guid.NewGuid();
            Type heard = null;
            serverC.LocalCacheNotified += delegate(object sender, ExecutedEventArgs e) { lock (cacheC) cacheC.Add(e.ItemID); if (e.ItemID == id) heard = e.ItemType; };
            serverA.Notifying(id.GetHashCode(), null, new ExecutedEventArgs("Updated", id, typeof(CacheTests)));
            // C's own event is expected in its cache exactly once, so it must not arrive again
            // when C reads its own row back.
            serverC.Notifying(local.GetHashCode(), null, new ExecutedEventArgs("Updated", local, typeof(Role)));
            Assert.Equal(1, Arrivals(cacheB, id));
            // A's count is read without waiting, because its own event is expected in its cache by
            // the time Notifying returns.
            Assert.Equal(1, Count(cacheA, id));
            Assert.Equal(1, Arrivals(cacheC, id));
            Assert.Equal(1, Count(cacheC, local));
            Assert.Equal(typeof(CacheTests), heard);
        }

        [Fact]
        public void CustomEventReachesItsSubscribersAndNotTheCache()
        {
            Guid id = Guid.NewGuid();
            serverA.NotifyCustomEvent(id.GetHashCode(), "MenusChanged", id, typeof(Role).FullName);
            Assert.Equal(1, Arrivals(customB, id));
            // These are checked after B received the custom event, so a zero means the event
            // skipped the caches rather than not having arrived yet.
            Assert.Equal(0, Count(cacheB, id));
            Assert.Equal(0, Count(cacheA, id));
        }

        [Fact]
        public void RepeatedEventKeepsOneRowWithTheLaterValues()
        {
            int hash = Guid.NewGuid().GetHashCode();
            serverA.Notifying(hash, null, new ExecutedEventArgs("Updated", Guid.NewGuid(), typeof(Role)));
            Guid later = Guid.NewGuid();
            // This uses the same hash and event name as before, which the probe below sets as the
            // row's key. The one row is expected to be overwritten with the later id and type
            // name.
            serverA.Notifying(hash, null, new ExecutedEventArgs("Updated", later, typeof(User)));

            PersistedCacheDependency probe = new PersistedCacheDependency();
            probe.EventHash = hash;
            probe.EventName = "Updated";
            PersistedCacheDependency stored = (PersistedCacheDependency)OdbClass.LoadByPrimaryKey(probe, NolicsHelper.SetConnection("Tests"), ObDataCache.Current);
            Assert.Equal(later, stored.ObjectID);
            Assert.Equal(typeof(User).AssemblyQualifiedName, stored.ObjectType);
        }
    }
}
