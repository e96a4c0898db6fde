using System;
using System.Runtime.CompilerServices;
using Telerik.Caching;
using System.Configuration.Provider;
using Nolics.ORMapper.Base;
using System.Timers;

namespace Telerik.DataAccess
{
    /// <summary>
    /// The database cache dependency handler class
    /// </summary>
    public class DatabaseCacheDependencyHandler : CacheDependencyHandler
    {
        #region Fields

        /// <summary>
        /// Holds subscribers to CustomEvent, which is only added to or removed from here.
        /// </summary>
        private EventHandler customEventHandlers;
        private Nolics.ORMapper.Base.OdbDataProvider dbProvider;
        /// <summary>
        /// Starts at construction time, so events written to the table before this instance existed
        /// are not replayed.
        /// </summary>
        private DateTime lastCheck = DateTime.UtcNow;
        /// <summary>
        /// The time stamped on this server's latest own event, which the poller does not send back
        /// to it.
        /// </summary>
        private DateTime lastOwnChange;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a new object of type <see cref="DatabaseCacheDependencyHandler"/>
        /// </summary>
        /// <param name="interval"></param>
        /// <param name="connectionString"></param>
        public DatabaseCacheDependencyHandler(double interval, string connectionString)
        {
            // The provider must be set up and the schema upgraded before the timer starts polling
            // the dependency table.
            DataConnection.Initialize(false, this.GetType().Assembly);
            this.dbProvider = NolicsHelper.SetConnection(connectionString);
            NolicsHelper.UpgradeDatabase(this.dbProvider);
            // With an interval of zero or less no timer is created, so this server only writes
            // events and never reads other servers' events.
            if (interval > 0)
            {
                Timer timer = new Timer(interval);
                timer.Elapsed += new ElapsedEventHandler(timer_Elapsed);
                timer.Start();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called on notify
        /// </summary>
        /// <param name="eventHash"></param>
        /// <param name="sender">The <see cref="ProviderBase"/> that notifies</param>
        /// <param name="e">An <see cref="EventArgs"/> object that represents the event arguments</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected override bool OnNotifying(int eventHash, System.Configuration.Provider.ProviderBase sender, ExecutedEventArgs e)
        {
            // lastCheck stays where it is, so events from other servers that are not yet polled
            // still arrive; the poller knows this server's own event by its stamp. The type is
            // stored with its assembly, so that other servers can resolve it.
            this.lastOwnChange = DateTime.UtcNow;
            this.UpdateDatabase(eventHash, e.CommandName, e.ItemID, e.ItemType.AssemblyQualifiedName, this.lastOwnChange, false);
            return base.OnNotifying(eventHash, sender, e);
        }

        /// <summary>
        /// Called when the listening interval elapses.
        /// </summary>
        /// <param name="sender">The <see cref="Object"/> that notifies</param>
        /// <param name="e">An <see cref="EventArgs"/> object that represents the event arguments</param>
        [MethodImpl(MethodImplOptions.Synchronized)]
        protected virtual void timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Loads the dependency rows that changed after lastCheck.
            GetCacheDependency persister = new GetCacheDependency();
            persister.Provider = this.dbProvider;
            persister.LastCheck = this.lastCheck;
            // Taken before the load, so rows committed while the query runs are picked up by
            // the next poll.
            DateTime checkedAt = DateTime.UtcNow;
            persister.LoadAll();

            this.lastCheck = checkedAt;
            foreach (PersistedCacheDependency dep in persister)
            {
                // Custom events are saved to the table but are not sent back through Notify here;
                // they go to the CustomEvent subscribers instead.
                if (!dep.IsCustomEvent)
                {
                    if (dep.DateChanged == this.lastOwnChange)
                        continue;
                    // Type.GetType is called without throwing, so an unresolved type name is
                    // passed on as null.
                    Notify(dep.EventHash, null, new ExecutedEventArgs(dep.EventName, dep.ObjectID, Type.GetType(dep.ObjectType, false)));
                }
                else if (customEventHandlers != null)
                {
                    customEventHandlers(this, new ExecutedEventArgs(dep.EventName, dep.ObjectID, Type.GetType(dep.ObjectType, false)));
                }
            }
        }

        /// <summary>
        /// Upserts one row per event hash and name, so repeated events overwrite the previous
        /// object, type and time and do not add rows.
        /// </summary>
        private void UpdateDatabase(int eventHash, string eventName, Guid objectID, string objectType, DateTime lastChanged, bool isCustomEvent)
        {
            PersistedCacheDependency dep = new PersistedCacheDependency();
            dep.EventHash = eventHash;
            dep.EventName = eventName;
            // The primary key is built from EventHash and EventName on the probe object.
            PersistedCacheDependency existing = (PersistedCacheDependency)OdbClass.LoadByPrimaryKey(dep, this.dbProvider, ObDataCache.Current);
            Transaction transaction = new Transaction();
            if (existing == null)
            {
                transaction.Create(dep, this.dbProvider);
            }
            else
            {
                dep = existing;
                transaction.Join(dep);
            }
            dep.ObjectID = objectID;
            dep.ObjectType = objectType;
            dep.DateChanged = lastChanged;
            dep.IsCustomEvent = isCustomEvent;
            transaction.Commit();
        }

        /// <summary>
        /// Notifies the custom event.
        /// </summary>
        /// <param name="eventHash">The event hash.</param>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="objectID">The object ID.</param>
        /// <param name="objectType">Type of the object.</param>
        public virtual void NotifyCustomEvent(int eventHash, string eventName, Guid objectID, string objectType)
        {
            // Stamped with the current UTC time, which is compared against lastCheck when other
            // servers poll.
            this.UpdateDatabase(eventHash, eventName, objectID, objectType, DateTime.UtcNow, true);
        }

        /// <summary>
        /// Occurs when [custom event].
        /// </summary>
        public event EventHandler CustomEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { customEventHandlers += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { customEventHandlers -= value; }
        }

        #endregion
    }
}
