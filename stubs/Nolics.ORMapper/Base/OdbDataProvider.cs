// Stand-in for the Nolics ORMapper library (which can't be had here): the base of the data
// providers, and the active provider that calls naming none use.
using System.Collections.Generic;
using System.Data;

namespace Nolics.ORMapper.Base
{
    public abstract class OdbDataProvider
    {
        private static OdbDataProvider current;

        internal static OdbDataProvider Current
        {
            get { return current; }
        }

        /// <summary>Setting it makes this the provider of the calls that name none.</summary>
        public bool Active
        {
            get { return current == this; }
            set
            {
                if (value)
                    current = this;
                else if (current == this)
                    current = null;
            }
        }

        public abstract void Open();

        public abstract void Close();

        /// <summary>Creates what the registered classes need in the data store.</summary>
        public abstract void Upgrade();

        /// <summary>Runs each parameter row of each query table; the result has one table per loaded class.</summary>
        public abstract DataSet ExecQuery(DataSet queries);

        /// <summary>The stored objects of the class whose columns hold the values.</summary>
        internal abstract List<IOdbView> LoadWhere(OdbClassManager.OdbClassInfo info, string[] columns, object[] values, ObDataCache cache);

        /// <summary>Writes the objects of one transaction, all or none.</summary>
        internal abstract void Write(Transaction tran, List<IOdbClass> objects);

        internal static void Store(Transaction tran, List<IOdbClass> objects)
        {
            Dictionary<OdbDataProvider, List<IOdbClass>> byProvider = new Dictionary<OdbDataProvider, List<IOdbClass>>();
            foreach (IOdbClass obj in objects)
            {
                OdbDataProvider provider = obj.Provider ?? current;
                if (!byProvider.ContainsKey(provider))
                    byProvider[provider] = new List<IOdbClass>();
                byProvider[provider].Add(obj);
            }
            foreach (KeyValuePair<OdbDataProvider, List<IOdbClass>> part in byProvider)
                part.Key.Write(tran, part.Value);
        }
    }
}
