/*
 * Tests the query classes against a TempDatabase: name lookups that ignore case, role listing,
 * member search, a dynamic query with conditions and ordering, and PagingQuery's page and total.
 * Populate upgrades the schema, adds the users and then adds the roles with their members in one
 * transaction. The tests populate a second application, Other, so the results also show that each
 * query stays inside its own application.
 */
using System;
using System.Collections.Generic;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;
using Telerik.DataAccess.AspnetProviders;
using Telerik.DataAccess.Providers;
using Xunit;

namespace Telerik.DataAccess.Tests
{
    public class QueryTests
    {
        /// <summary>Stores the users (the anonymous ones named with a leading '~') and the roles with their members.</summary>
        internal static Application Populate(TempDatabase db, string appName, string[] users, params string[][] roles)
        {
            NolicsHelper.UpgradeDatabase(db.Provider);
            Application app = Application.GetApplication(appName, db.Provider);
            Dictionary<string, User> byName = TempDatabase.AddUsers(app, users);
            Transaction tran = new Transaction();
            // Each role array holds the role name first and then its members' names. Every member
            // must be among users, or the dictionary lookup throws KeyNotFoundException.
            foreach (string[] role in roles)
            {
                Role created = new Role(app, role[0]);
                tran.Create(created, db.Provider);
                for (int i = 1; i < role.Length; i++)
                    created.AddUser(byName[role[i]], tran);
            }
            // The roles and memberships are committed together at the end.
            tran.Commit();
            return app;
        }

        private static List<string> UserNames(IEnumerable<User> users)
        {
            List<string> names = new List<string>();
            foreach (User user in users)
                names.Add(user.UserName);
            return names;
        }

        [Fact]
        public void QueriesReturnTheMatchingRows()
        {
            using (TempDatabase db = new TempDatabase())
            {
                Populate(db, "Other", new[] { "ann" }, new[] { "Admins", "ann" });
                Application app = Populate(db, "Shop", new[] { "ann", "bob", "anna" },
                    new[] { "Staff", "ann", "bob", "anna" }, new[] { "Admins", "bob" });

                // Names match without regard to case: SHOP finds Shop, BOB finds bob and admins
                // finds Admins. carl is not a user, so null comes back.
                Assert.Equal(app.ApplicationId, Application.GetApplication("SHOP", db.Provider).ApplicationId);
                Assert.Equal("bob", app.GetUserByName("BOB").UserName);
                Assert.Null(app.GetUserByName("carl"));
                Assert.Equal("Admins", app.GetRole("admins").RoleName);

                List<string> roles = new List<string>();
                foreach (Role role in app.GetAllRoles())
                    roles.Add(role.RoleName);
                // Other's Admins role is not listed, and Shop's roles come back in name order, not
                // in the order they were created.
                Assert.Equal(new[] { "Admins", "Staff" }, roles);

                List<string> found = new List<string>();
                // ann% matches ann and anna in Staff. bob is a member but doesn't match, and the
                // role is found from its lower-case name.
                foreach (UsersInRole member in app.FindUsersInRole("ann%", "staff"))
                    found.Add(member.User_lnk.UserName);
                found.Sort();
                Assert.Equal(new[] { "ann", "anna" }, found);

                GetUsersDyn dynamic = new GetUsersDyn();
                dynamic.Provider = db.Provider;
                // Both conditions must hold, and UserName DESC puts anna before ann.
                dynamic.AndCondition("ApplicationId", QueryCondition.Equal, app.ApplicationId);
                dynamic.AndCondition("LoweredUserName", QueryCondition.Like, "an%");
                dynamic.OrderBy = "UserName DESC";
                dynamic.LoadAll();
                Assert.Equal(new[] { "anna", "ann" }, UserNames(dynamic));
            }
        }

        /// <summary>
        /// Users whose name starts with 'a', or anonymous users whose name ends with 'z', of one
        /// application: (c1 AND c2) OR (c3 AND c4 AND c5), ordered by name; the page is two from fromElement on.
        /// </summary>
        private static int LoadPage(TempDatabase db, Application app, List<string> page, int fromElement = 1)
        {
            PagingQuery<User> query = new PagingQuery<User>();
            query.Provider = db.Provider;
            query.AndCondition("ApplicationId", QueryCondition.Equal, app.ApplicationId);
            query.AndCondition("LoweredUserName", QueryCondition.Like, "a%");
            query.OrCondition("LoweredUserName", QueryCondition.Like, "%z");
            query.AndCondition("IsAnonymous", QueryCondition.Equal, true);
            query.AndCondition("Application.LoweredApplicationName", QueryCondition.Equal, "shop");
            query.OrderBy = "UserName";
            int total;
            query.Load(2, fromElement, out total);
            page.AddRange(UserNames(query));
            return total;
        }

        [Theory]
        [InlineData(typeof(ExtendedSqlServer2005Provider))]
        [InlineData(typeof(ExtendedOracleProvider))]
        public void PagingQueryGivesThePageAndTheTotal(Type providerType)
        {
            // Each provider type is built through its constructor that takes a connection string,
            // given an empty one, and handed to TempDatabase.
            SQLDataProvider provider = (SQLDataProvider)Activator.CreateInstance(providerType, string.Empty);
            using (TempDatabase db = new TempDatabase(provider))
            {
                Populate(db, "Other", new[] { "abe", "~oz" });
                Application app = Populate(db, "Shop", new[] { "amy", "abe", "al", "bo", "~liz", "luz", "~ana" });
                List<string> page = new List<string>();
                // In Shop, abe, al, amy and ana match a%, and liz is anonymous and ends in z. luz
                // is not anonymous, and Other's oz fails the application name. That makes a total
                // of 5; by name the order is abe, al, amy, ana, liz, so the page of two from
                // element 1 is al and amy.
                Assert.Equal(5, LoadPage(db, app, page));
                Assert.Equal(new[] { "al", "amy" }, page);
            }
        }

        [Fact]
        public void PagingQueryOnAPlainProviderCountsThroughThePageAndOneMore()
        {
            using (TempDatabase db = new TempDatabase())
            {
                Application app = Populate(db, "Shop", new[] { "amy", "abe", "al", "ava", "ali" });
                List<string> page = new List<string>();
                // All five names match a%; sorted, they are abe, al, ali, amy, ava. From element 1
                // the page is al and ali, and total stops at 1 + 2 + 1 = 4. From element 4 only
                // ava is left, so total is the true count, 5.
                Assert.Equal(4, LoadPage(db, app, page));
                Assert.Equal(new[] { "al", "ali" }, page);
                page.Clear();
                Assert.Equal(5, LoadPage(db, app, page, 4));
                Assert.Equal(new[] { "ava" }, page);
            }
        }
    }
}
