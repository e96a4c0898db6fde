/*
 * Tests the object store beneath the providers, each test on its own TempDatabase. The schema is
 * brought up to date first, and objects are then written through a Transaction: Join for an object
 * already stored, Create for a new one, Delete, then Commit. The tests check loading by primary
 * key, that a failed commit stores nothing and restores fields changed in memory, that deleting a
 * role removes its memberships, and that a second schema upgrade does nothing.
 */
using System;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;
using Telerik.DataAccess.AspnetProviders;
using Telerik.DataAccess.Private;
using Xunit;

namespace Telerik.DataAccess.Tests
{
    public class StoreTests
    {
        /// <summary>
        /// The tables must exist before GetApplication can return a stored application under this
        /// name.
        /// </summary>
        private static Application NewApplication(TempDatabase db, string name)
        {
            NolicsHelper.UpgradeDatabase(db.Provider);
            return Application.GetApplication(name, db.Provider);
        }

        [Fact]
        public void CreatedObjectIsLoadedChangedAndDeleted()
        {
            using (TempDatabase db = new TempDatabase())
            {
                Application app = NewApplication(db, "Shop");
                // A probe object that carries only the key is enough for LoadByPrimaryKey to find
                // the stored row.
                Application probe = new Application();
                probe.ApplicationId = app.ApplicationId;
                Application loaded = (Application)OdbClass.LoadByPrimaryKey(probe, db.Provider, ObDataCache.Current);
                Assert.Equal("Shop", loaded.ApplicationName);

                Transaction tran = new Transaction();
                // Joining the loaded object before changing it lets Commit write the new
                // Description.
                tran.Join(loaded);
                loaded.Description = "changed";
                tran.Commit();
                // The overload without a provider works here because TempDatabase made db.Provider
                // the active one.
                Assert.Equal("changed", ((Application)OdbClass.LoadByPrimaryKey(probe)).Description);

                tran = new Transaction();
                tran.Delete(loaded);
                tran.Commit();
                Assert.Null(OdbClass.LoadByPrimaryKey(probe));
            }
        }

        [Fact]
        public void FailedCommitStoresNothingAndUndoesFields()
        {
            using (TempDatabase db = new TempDatabase())
            {
                Application app = NewApplication(db, "Shop");

                Application unnamed = new Application();
                unnamed.ApplicationId = Guid.NewGuid();
                Transaction tran = new Transaction();
                tran.Create(unnamed);
                // ApplicationName is required, so Commit throws MandatoryException and the row is
                // never stored.
                Assert.Throws<MandatoryException>(() => tran.Commit());
                Assert.Null(OdbClass.LoadByPrimaryKey(unnamed));

                // A second role under the same lowered name breaks the unique index; the
                // change made to the first in the same transaction is undone and not stored.
                tran = new Transaction();
                tran.Join(app);
                app.Description = "lost";
                Role duplicateName = new Role(app, "Admins");
                tran.Create(duplicateName);
                tran.Create(new Role(app, "ADMINS"));
                // ThrowsAny accepts any exception type for the broken unique index.
                Assert.ThrowsAny<Exception>(() => tran.Commit());
                Assert.Null(app.Description);
                Assert.Null(((Application)OdbClass.LoadByPrimaryKey(app)).Description);
                Assert.Null(OdbClass.LoadByPrimaryKey(duplicateName));
            }
        }

        [Fact]
        public void DeletedRoleTakesItsMembershipsAlong()
        {
            using (TempDatabase db = new TempDatabase())
            {
                Application app = NewApplication(db, "Shop");
                User user = new User(app, "ann", Guid.Empty);
                user.Password = "p";
                user.PasswordSalt = "s";
                Role role = new Role(app, "Admins");
                Transaction tran = new Transaction();
                tran.Create(user);
                tran.Create(role);
                // The membership joins the same transaction, so one Commit stores the user, the
                // role and the link.
                role.AddUser(user, tran);
                tran.Commit();
                Assert.Equal(new[] { "ann" }, role.GetUsers());
                Assert.Equal(new[] { "Admins" }, user.GetRoles());

                tran = new Transaction();
                tran.Delete(role);
                tran.Commit();
                // Only the role was deleted, yet the user now lists no roles, because its
                // membership went with it.
                Assert.Empty(user.GetRoles());
            }
        }

        /// <summary>
        /// Counts calls to Upgrade; the empty connection string is replaced by TempDatabase before
        /// use.
        /// </summary>
        private class CountingProvider : SqlServer2005Provider
        {
            public int Upgrades;

            public CountingProvider()
                : base(string.Empty)
            {
            }

            public override void Upgrade()
            {
                Upgrades++;
                base.Upgrade();
            }
        }

        [Fact]
        public void SchemaIsUpgradedOnlyOnce()
        {
            CountingProvider provider = new CountingProvider();
            using (TempDatabase db = new TempDatabase(provider))
            {
                NolicsHelper.UpgradeDatabase(provider);
                // Calling UpgradeDatabase a second time on the same provider must not upgrade
                // again.
                NolicsHelper.UpgradeDatabase(provider);
                Assert.Equal(1, provider.Upgrades);
                // After the upgrade, a Variable named SchemaVersion is stored.
                Variable probe = new Variable();
                probe.Name = "SchemaVersion";
                Assert.NotNull(OdbClass.LoadByPrimaryKey(probe));
            }
        }
    }
}
