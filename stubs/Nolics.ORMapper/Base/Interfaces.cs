// Stand-in for the Nolics ORMapper library (which can't be had here): the interfaces, states and
// exceptions that the generated entity classes of Telerik.DataAccess implement and throw.
using System;

namespace Nolics.ORMapper.Base
{
    /// <summary>An object that can be loaded from and saved to a data store.</summary>
    public interface IOdbView
    {
        OdbDataProvider Provider { get; }
        ObDataCache Cache { get; }
        IOdbView LoadDSData(OdbSerializationLoad serInfo);
        void LoadedDSData(GroupLoader loader);
        void SaveDSData(OdbSerializationSave serInfo);
        void Attach(OdbDataProvider provider, ObDataCache cache);
    }

    /// <summary>A stored object with a primary key that takes part in transactions.</summary>
    public interface IOdbClass : IOdbView
    {
        OdbObjectStates CurrentState { get; }
        Transaction CurrentTransaction { get; }
        ObKey GetPrimaryKey();
        ObKey GetForeignKey(int index);
        ObKey GetForeignKey(Type keyType);
        void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache);
        void Delete();
        void Undelete();
        void BeginCommit();
        void Join(Transaction tran);
        void Leave(Transaction tran, bool undo);
    }

    /// <summary>Called at commit for an object that the transaction creates.</summary>
    public interface IOdbEventCreate
    {
        void CreateObject(OdbDataProvider provider);
    }

    /// <summary>Called at commit for every object in the transaction.</summary>
    public interface IOdbEventVerify
    {
        void VerifyObject();
    }

    /// <summary>Called at commit for an object that the transaction deletes.</summary>
    public interface IOdbEventDelete
    {
        void DeleteObject();
    }

    /// <summary>Where an object stands towards its data store.</summary>
    public enum OdbObjectStates
    {
        /// <summary>Not stored and not created yet.</summary>
        New,
        /// <summary>Read from the store.</summary>
        Loaded,
        /// <summary>To be inserted by its transaction.</summary>
        Created,
        /// <summary>To be deleted by its transaction.</summary>
        Deleted
    }

    /// <summary>An error of the mapper; the message is formatted from the arguments when there are any.</summary>
    public class NolnetException : Exception
    {
        public NolnetException(string code, string format, params object[] args)
            : base(args == null || args.Length == 0 ? format : string.Format(format, args))
        {
        }
    }

    /// <summary>A string longer than its column allows.</summary>
    public class LengthException : NolnetException
    {
        public LengthException(string field, int length)
            : base("errLength", "The value of {0} is longer than {1} characters.", field, length)
        {
        }
    }

    /// <summary>A mandatory column left null.</summary>
    public class MandatoryException : NolnetException
    {
        public MandatoryException(string field)
            : base("errMandatory", "{0} must have a value.", field)
        {
        }
    }

    /// <summary>The cache of loaded objects that a load or a transaction works in.</summary>
    public class ObDataCache
    {
        private static ObDataCache current = new ObDataCache();

        /// <summary>The cache of the running request.</summary>
        public static ObDataCache Current
        {
            get { return current; }
        }

        internal static void Reset()
        {
            current = new ObDataCache();
        }
    }
}
