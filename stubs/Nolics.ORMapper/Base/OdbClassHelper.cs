// Stand-in for the Nolics ORMapper library (which can't be had here): the helpers that the
// generated entity classes call to keep their state, provider, cache and transaction.
using System;
using System.ComponentModel;
using System.Reflection;

namespace Nolics.ORMapper.Base
{
    public static class OdbClassHelper
    {
        /// <summary>Nothing to prepare: the generated fields start at their defaults.</summary>
        public static void ContructClass(IOdbClass obj)
        {
        }

        /// <summary>A stored object is changed only inside a transaction.</summary>
        public static void CheckAssign(IOdbClass obj, string property, object oldValue, object newValue)
        {
            OdbObjectStates state = obj.CurrentState;
            if ((state == OdbObjectStates.Loaded || state == OdbObjectStates.Deleted) && obj.CurrentTransaction == null)
                throw new NolnetException("errNoTransaction", "{0}.{1} can't be changed outside a transaction.", obj.GetType().Name, property);
        }

        /// <summary>A key column follows the same rule; the row is updated by its original key.</summary>
        public static void CheckCPAssign(IOdbClass obj, string property, object oldValue, object newValue)
        {
            CheckAssign(obj, property, oldValue, newValue);
        }

        public static void CheckLinkAssign<T>(IOdbClass obj, string property, LinkToValue<T> link, T value) where T : class
        {
            CheckAssign(obj, property, link.Value, value);
        }

        /// <summary>Nothing to update: foreign keys are built from the fields when asked for.</summary>
        public static void UpdateFK(IOdbClass obj, Type keyType)
        {
        }

        public static void PropertyChanged(PropertyChangedEventHandler handler, object obj, string propertyName)
        {
            if (handler != null)
                handler(obj, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>Nothing to do before the fields are read.</summary>
        public static void BeginLoadClass(IOdbView obj, OdbSerializationLoad serInfo)
        {
        }

        public static IOdbView EndLoadClass(IOdbView obj, OdbSerializationLoad serInfo, ref OdbObjectStates state,
            ref Transaction tran, ref OdbDataProvider provider, ref ObDataCache cache)
        {
            state = OdbObjectStates.Loaded;
            tran = null;
            provider = serInfo.Provider;
            cache = serInfo.Cache;
            return obj;
        }

        /// <summary>Nothing to write besides the columns that the class writes itself.</summary>
        public static void SaveClass(IOdbView obj, OdbSerializationSave serInfo)
        {
        }

        /// <summary>Nothing to verify besides the checks that the class makes itself.</summary>
        public static void VerifyClass(IOdbClass obj)
        {
        }

        public static void CreateClass(IOdbClass obj, Transaction tran, OdbDataProvider provider, ObDataCache cache,
            ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
        {
            obj.Join(tran);
            state = OdbObjectStates.Created;
            objProvider = provider;
            objCache = cache;
        }

        public static void AttachProvider(IOdbView obj, OdbDataProvider provider, ObDataCache cache,
            ref OdbObjectStates state, ref OdbDataProvider objProvider, ref ObDataCache objCache)
        {
            state = OdbObjectStates.Loaded;
            objProvider = provider;
            objCache = cache;
        }

        public static void DeleteClass(IOdbClass obj, ref OdbObjectStates state)
        {
            CheckAssign(obj, "state", state, OdbObjectStates.Deleted);
            state = OdbObjectStates.Deleted;
        }

        public static void UndeleteClass(IOdbClass obj, ref OdbObjectStates state)
        {
            if (state == OdbObjectStates.Deleted)
                state = obj.CurrentTransaction == null ? OdbObjectStates.Loaded : obj.CurrentTransaction.StateAtJoin(obj);
        }

        public static void JoinTransaction(IOdbClass obj, Transaction tran, ref Transaction objTran, ref OdbObjectStates state)
        {
            tran.Enlist(obj, state);
            objTran = tran;
        }

        /// <summary>An undo goes back to the state at joining; a commit leaves a stored object, or a new one after a delete.</summary>
        public static void LeaveTransaction(IOdbClass obj, Transaction tran, bool undo, ref Transaction objTran, ref OdbObjectStates state)
        {
            if (undo)
                state = tran.StateAtJoin(obj);
            else
                state = state == OdbObjectStates.Deleted || state == OdbObjectStates.New ? OdbObjectStates.New : OdbObjectStates.Loaded;
            objTran = null;
        }
    }

    /// <summary>Loads stored objects by their keys.</summary>
    public static class OdbClass
    {
        public static IOdbClass LoadByPrimaryKey(IOdbClass obj)
        {
            return LoadByPrimaryKey(obj, null, ObDataCache.Current);
        }

        public static IOdbClass LoadByPrimaryKey(IOdbClass obj, OdbDataProvider provider, ObDataCache cache)
        {
            return (IOdbClass)Load(obj.GetType(), obj.GetPrimaryKey(), provider ?? obj.Provider, cache);
        }

        /// <summary>The stored object of the type with the key, or null.</summary>
        internal static IOdbView Load(Type type, ObKey key, OdbDataProvider provider, ObDataCache cache)
        {
            if (key.IsNull)
                return null;
            OdbClassManager.OdbClassInfo info = OdbClassManager.GetClassInfo(type, true);
            provider = provider ?? key.Provider ?? OdbDataProvider.Current;
            System.Collections.Generic.List<IOdbView> found = provider.LoadWhere(info, info.KeyColumns, key.Keys(), cache ?? ObDataCache.Current);
            return found.Count > 0 ? found[0] : null;
        }
    }

    /// <summary>Registers the classes that the mapper works with.</summary>
    public static class DataConnection
    {
        /// <summary>Registers the entity and query classes of the assembly; the stand-in keeps one registry whatever the host.</summary>
        public static void Initialize(bool webApplication, Assembly assembly)
        {
            OdbClassManager.Register(assembly);
        }

        /// <summary>Starts a new request with an empty cache.</summary>
        public static void InitWebRequest()
        {
            ObDataCache.Reset();
        }
    }
}
