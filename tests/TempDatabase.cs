using System;
using System.IO;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;

namespace Telerik.DataAccess.Tests
{
    /// <summary>A provider on a new SQLite file, made the active one, with the library's classes registered.</summary>
    public sealed class TempDatabase : IDisposable
    {
        public TempDatabase()
            : this(new SqlServer2005Provider(string.Empty))
        {
        }

        public TempDatabase(SQLDataProvider provider)
        {
            DataConnection.Initialize(false, typeof(NolicsHelper).Assembly);
            FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db");
            Provider = provider;
            Provider.ConnectionString = "Data Source=" + FilePath;
            Provider.Active = true;
            Provider.Open();
        }

        public string FilePath { get; private set; }
        public SQLDataProvider Provider { get; private set; }

        public void Dispose()
        {
            Provider.Active = false;
            Provider.Close();
            File.Delete(FilePath);
        }
    }
}
