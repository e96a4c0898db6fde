/*
 * xUnit tests for TelerikRoleProvider, built the way System.Web builds a provider from a providers
 * entry in the config, so Initialize receives the same attributes a site would give it. Most tests
 * call NewProvider, which picks a fresh application name on the shared "Tests" connection, so
 * roles left by other tests stay out of the lists checked here. Users are written straight to the
 * store through TempDatabase.AddUsers before they are added to roles. The tests cover role
 * lifecycle, membership lookups with wildcard patterns, setup from config, and the exceptions
 * raised for bad roles and bad attributes.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Web.Configuration;
using System.Web.Security;
using Nolics.ORMapper.Base;
using Telerik.DataAccess.AspnetProviders;
using Xunit;

namespace Telerik.DataAccess.Tests
{
    public class RoleProviderTests
    {
        /// <summary>The provider as System.Web makes it from a providers entry of the config.</summary>
        internal static ProviderBase Load(Type type, NameValueCollection attributes)
        {
            // The name "Telerik" becomes the provider's Name, which
            // ProviderIsSetUpFromItsConfigEntry checks; the assembly-qualified type name lets
            // InstantiateProvider load the type.
            ProviderSettings settings = new ProviderSettings("Telerik", type.AssemblyQualifiedName);
            settings.Parameters.Add(attributes);
            // InstantiateProvider passes the parameters to Initialize and requires the new
            // instance to be of the given base type.
            return ProvidersHelper.InstantiateProvider(settings, type.BaseType);
        }

        /// <summary>A role provider on the Tests connection, in an application of its own.</summary>
        internal static TelerikRoleProvider NewProvider()
        {
            NameValueCollection attributes = new NameValueCollection();
            attributes["connectionStringName"] = "Tests";
            // A new GUID as application name keeps this provider's roles apart from every other
            // test's in the same database.
            attributes["applicationName"] = Guid.NewGuid().ToString();
            return (TelerikRoleProvider)Load(typeof(TelerikRoleProvider), attributes);
        }

        [Fact]
        public void RolesAreCreatedListedAndDeleted()
        {
            TelerikRoleProvider roles = NewProvider();
            roles.CreateRole("Editors");
            roles.CreateRole("Admins");
            // Editors was created first, yet Admins is expected first, so the list is in name
            // order.
            Assert.Equal(new[] { "Admins", "Editors" }, roles.GetAllRoles());
            // Looking up "admins" in lower case still finds "Admins": role names match without
            // regard to case.
            Assert.True(roles.RoleExists("admins"));

            Assert.True(roles.DeleteRole("Admins", true));
            // A second delete of the same role returns false instead of throwing.
            Assert.False(roles.DeleteRole("Admins", true));
            Assert.False(roles.RoleExists("Admins"));
            Assert.Equal(new[] { "Editors" }, roles.GetAllRoles());

            // Changing ApplicationName points the provider at another, empty application, so the
            // roles above are no longer listed.
            roles.ApplicationName = Guid.NewGuid().ToString();
            Assert.Empty(roles.GetAllRoles());
        }

        [Fact]
        public void UsersAreAddedToRolesAndRemoved()
        {
            TelerikRoleProvider roles = NewProvider();
            // The users must exist in the provider's application before AddUsersToRoles can link
            // them.
            TempDatabase.AddUsers(roles.Application, "ann", "anna", "bob");
            roles.CreateRole("Editors");
            roles.CreateRole("Admins");
            roles.AddUsersToRoles(new[] { "ann", "anna", "bob" }, new[] { "Editors" });
            roles.AddUsersToRoles(new[] { "ann" }, new[] { "Admins" });
            roles.RemoveUsersFromRoles(new[] { "bob" }, new[] { "Editors" });

            Assert.True(roles.IsUserInRole("ann", "Admins"));
            Assert.False(roles.IsUserInRole("bob", "Editors"));
            // Sorted makes the check independent of the order in which the provider returns names.
            Assert.Equal(new[] { "Admins", "Editors" }, Sorted(roles.GetRolesForUser("ann")));
            // An unknown user yields an empty array, while an unknown role throws in
            // RoleErrorsAreRefused.
            Assert.Empty(roles.GetRolesForUser("nobody"));
            Assert.Equal(new[] { "ann", "anna" }, Sorted(roles.GetUsersInRole("Editors")));
            // "%" is a wildcard: "an%" matches ann and anna, and bob has already left Editors.
            Assert.Equal(new[] { "ann", "anna" }, Sorted(roles.FindUsersInRole("Editors", "an%")));
            // "%na" matches only names ending in "na", and the role is found even when written as
            // "editors".
            Assert.Equal(new[] { "anna" }, roles.FindUsersInRole("editors", "%na"));
        }

        [Fact]
        public void ProviderIsSetUpFromItsConfigEntry()
        {
            NameValueCollection attributes = new NameValueCollection();
            attributes["connectionStringName"] = "Tests";
            TelerikRoleProvider roles = (TelerikRoleProvider)Load(typeof(TelerikRoleProvider), attributes);
            // With no applicationName attribute, the provider takes the default application name.
            Assert.Equal(SecUtility.GetDefaultAppName(), roles.ApplicationName);
            Assert.Equal("Telerik", roles.Name);

            // A second start on the same database finds the schema and the application in place.
            TelerikRoleProvider again = (TelerikRoleProvider)Load(typeof(TelerikRoleProvider), attributes);
            // Loading twice must not create a second application: both providers share one
            // ApplicationId.
            Assert.Equal(roles.Application.ApplicationId, again.Application.ApplicationId);
        }

        [Fact]
        public void RoleErrorsAreRefused()
        {
            TelerikRoleProvider roles = NewProvider();
            TempDatabase.AddUsers(roles.Application, "ann");
            roles.CreateRole("Editors");
            roles.AddUsersToRoles(new[] { "ann" }, new[] { "Editors" });

            // A name that differs only in case counts as a duplicate.
            Assert.Throws<ProviderException>(() => roles.CreateRole("EDITORS"));
            // Passing true refuses to delete a role that still has a member.
            Assert.Throws<ProviderException>(() => roles.DeleteRole("Editors", true));
            Assert.Throws<ProviderException>(() => roles.GetUsersInRole("Nobody"));
            Assert.Throws<ProviderException>(() => roles.FindUsersInRole("Nobody", "a%"));
            // A blank name, a name with a comma and a null name are argument errors, not
            // ProviderExceptions.
            Assert.Throws<ArgumentException>(() => roles.CreateRole(" "));
            Assert.Throws<ArgumentException>(() => roles.CreateRole("a,b"));
            Assert.Throws<ArgumentNullException>(() => roles.CreateRole(null));

            // Passing false deletes the populated role, and ann's membership goes with it.
            Assert.True(roles.DeleteRole("Editors", false));
            Assert.Empty(roles.GetRolesForUser("ann"));
        }

        [Fact]
        public void SetUpErrorsAreRefused()
        {
            // Three broken entries: no connection string name, an unknown attribute, and an
            // application name 256 characters long.
            NameValueCollection noConnection = new NameValueCollection();
            noConnection["applicationName"] = "App";
            NameValueCollection unknown = new NameValueCollection();
            unknown["connectionStringName"] = "Tests";
            unknown["colour"] = "blue";
            NameValueCollection longName = new NameValueCollection();
            longName["connectionStringName"] = "Tests";
            longName["applicationName"] = new string('a', 256);

            foreach (NameValueCollection attributes in new[] { noConnection, unknown, longName })
            {
                Assert.Throws<ProviderException>(() => Load(typeof(TelerikRoleProvider), new NameValueCollection(attributes)));
            }
        }

        private static string[] Sorted(string[] values)
        {
            // Sorts the given array in place by ordinal comparison and returns that same array.
            Array.Sort(values, StringComparer.Ordinal);
            return values;
        }
    }
}
