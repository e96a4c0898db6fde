using System;
using System.Collections.Generic;
using System.IO;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;
using Telerik.DataAccess.AspnetProviders;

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

        /// <summary>
        /// Stores users of the application on the active provider, as a membership provider would;
        /// a name with a leading '~' makes an anonymous user.
        /// </summary>
        public static Dictionary<string, User> AddUsers(Application app, params string[] names)
        {
            Dictionary<string, User> users = new Dictionary<string, User>();
            Transaction tran = new Transaction();
            foreach (string name in names)
            {
                User user = new User(app, name.TrimStart('~'), Guid.Empty);
                user.IsAnonymous = name.StartsWith("~");
                user.Password = "secret";
                user.PasswordSalt = "salt";
                tran.Create(user);
                users[user.UserName] = user;
            }
            tran.Commit();
            return users;
        }

        public void Dispose()
        {
            Provider.Active = false;
            Provider.Close();
            File.Delete(FilePath);
        }
    }
}
