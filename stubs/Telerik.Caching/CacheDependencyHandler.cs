// Stand-in for the cache framework that DatabaseCacheDependencyHandler derives from, which can't be
// had here: a provider's notification enters a handler through Notifying, and what the handler
// passes on to the local cache is raised as LocalCacheNotified, where the host can observe it.
using System;
using System.Configuration.Provider;

namespace Telerik.Caching
{
    /// <summary>A command that a provider executed on an item.</summary>
    public class ExecutedEventArgs : EventArgs
    {
        public ExecutedEventArgs(string commandName, Guid itemId, Type itemType)
        {
            CommandName = commandName;
            ItemID = itemId;
            ItemType = itemType;
        }

        public string CommandName { get; private set; }
        public Guid ItemID { get; private set; }
        public Type ItemType { get; private set; }
    }

    /// <summary>Passes cache events from providers to the local cache.</summary>
    public abstract class CacheDependencyHandler
    {
        /// <summary>Raised for each event passed to the local cache.</summary>
        public event EventHandler<ExecutedEventArgs> LocalCacheNotified;

        /// <summary>A provider's notification of an executed command.</summary>
        public bool Notifying(int eventHash, ProviderBase sender, ExecutedEventArgs e)
        {
            return OnNotifying(eventHash, sender, e);
        }

        /// <summary>Passes the provider's event on to the local cache.</summary>
        protected virtual bool OnNotifying(int eventHash, ProviderBase sender, ExecutedEventArgs e)
        {
            Notify(eventHash, sender, e);
            return true;
        }

        /// <summary>Passes an event to the local cache only.</summary>
        protected void Notify(int eventHash, ProviderBase sender, ExecutedEventArgs e)
        {
            EventHandler<ExecutedEventArgs> handler = LocalCacheNotified;
            if (handler != null)
                handler(this, e);
        }
    }
}
