/*
 * Runs the App.config providers end to end against a fresh database, so the order of steps
 * matters. It creates three users in one transaction, then works the role provider through the
 * static Roles class and pages the users with a PagingQuery. It then saves, reads, finds and
 * deletes profiles through ProfileBase and ProfileManager. When the cache settings use the
 * database, two handlers exchange notifications. Finally it prints the C# that an attribute's
 * PropertyGenerator builds for Title. Roles and profiles name users, so the users must be
 * committed before those calls.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Web.Profile;
using System.Web.Security;
using Microsoft.CSharp;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Generator;
using Telerik.Caching;
using Telerik.DataAccess.AspnetProviders;
using Telerik.DataAccess.Configuration;
using Telerik.DataAccess.CustomTypes;
using Telerik.DataAccess.Providers;

namespace Telerik.DataAccess.Example
{
    /// <summary>
    /// A console host that uses the providers registered in App.config as a web application would,
    /// through System.Web's own Roles, ProfileBase and ProfileManager classes.
    /// </summary>
    public static class Program
    {
        /// <summary>A class with a localized property, as the code generator would see it.</summary>
        private class Article
        {
            /// <summary>
            /// GetValueType finds Title only through an attribute derived from FieldValueAttribute;
            /// without one it returns null and the PropertyGenerator call in Main fails.
            /// </summary>
            [LocalizedPropertyValue]
            public string Title { get; set; }
        }

        public static void Main()
        {
            // Each run starts on a new database (the file that App.config's connection names).
            File.Delete("example.db");

            // A membership provider makes the users; this library holds none, so they are made
            // through the public User class in a transaction.
            Application app = ((TelerikRoleProvider)Roles.Provider).Application;
            Transaction tran = new Transaction();
            foreach (string name in new[] { "ann", "anna", "bob" })
            {
                User user = new User(app, name, Guid.Empty);
                user.Password = "secret";
                user.PasswordSalt = "salt";
                tran.Create(user);
            }
            tran.Commit();

            Roles.CreateRole("Admins");
            Roles.CreateRole("Editors");
            Roles.AddUsersToRoles(new[] { "ann", "anna", "bob" }, new[] { "Editors" });
            Roles.AddUserToRole("ann", "Admins");
            // After these three calls, ann is in Editors and Admins, anna only in Editors, and bob
            // in no role. So IsUserInRole(bob, Editors) prints False.
            Roles.RemoveUserFromRole("bob", "Editors");
            Print("GetAllRoles", Roles.GetAllRoles());
            Print("GetRolesForUser(ann)", Roles.GetRolesForUser("ann"));
            Print("GetUsersInRole(Editors)", Roles.GetUsersInRole("Editors"));
            Console.WriteLine("IsUserInRole(bob, Editors): " + Roles.IsUserInRole("bob", "Editors"));
            // "an%" is a LIKE pattern, so of the Editors it matches ann and anna, and both are
            // printed.
            Print("FindUsersInRole(Editors, an%)", Roles.Provider.FindUsersInRole("Editors", "an%"));
            Console.WriteLine("RoleExists(Admins): " + Roles.RoleExists("Admins"));
            try
            {
                // Admins still holds ann, so with throwOnPopulatedRole true this call is expected
                // to throw. The next call passes false and removes the role even though ann is
                // still in it.
                Roles.DeleteRole("Admins", true);
            }
            catch (Exception e)
            {
                Console.WriteLine("DeleteRole(Admins, throwOnPopulatedRole): " + e.Message);
            }
            Console.WriteLine("DeleteRole(Admins): " + Roles.DeleteRole("Admins", false));
            Console.WriteLine("RoleExists(Admins): " + Roles.RoleExists("Admins"));

            PagingQuery<User> users = new PagingQuery<User>();
            users.AndCondition("ApplicationId", QueryCondition.Equal, app.ApplicationId);
            users.OrderBy = "UserName";
            int total;
            // Following the printed label, this asks for the first page of two rows in UserName
            // order, which gives ann and anna. total receives the count of all three users.
            users.Load(2, 0, out total);
            // The array is sized from Count after the load, since a page can hold fewer rows than
            // its size.
            string[] page = new string[users.Count];
            for (int i = 0; i < users.Count; i++)
                page[i] = users[i].UserName;
            Print("PagingQuery<User> page 1 of size 2, total " + total, page);

            SaveProfile("ann", "Annie", 31, true, 4.5, new DateTime(1995, 5, 17));
            SaveProfile("anna", "Anna", 27, false, 5, new DateTime(1999, 9, 9));
            SaveProfile("bob", "Bobby", 42, false, 3.25, new DateTime(1984, 1, 2));
            // Reads back the values that the first SaveProfile call stored for ann. The Birthday
            // format in the next line keeps the output the same in every culture.
            ProfileBase ann = ProfileBase.Create("ann", true);
            Console.WriteLine("Profile of ann: " + string.Format(CultureInfo.InvariantCulture, "{0}, {1}, {2}, {3}, {4:yyyy-MM-dd}",
                ann["Nickname"], ann["Age"], ann["Newsletter"], ann["Rating"], ann["Birthday"]));
            int totalProfiles;
            PrintProfiles("GetAllProfiles", ProfileManager.GetAllProfiles(ProfileAuthenticationOption.All));
            // The page index counts from 0, so page 1 of size 1 holds the second of the two
            // matches, ann and anna. totalProfiles receives 2.
            PrintProfiles("FindProfilesByUserName(an%), page 2 of size 1",
                ProfileManager.FindProfilesByUserName(ProfileAuthenticationOption.All, "an%", 1, 1, out totalProfiles));
            Console.WriteLine("  of " + totalProfiles);
            // carl never had a profile, so at most ann's profile counts towards the number
            // returned.
            Console.WriteLine("DeleteProfiles(ann, carl): " + ProfileManager.DeleteProfiles(new[] { "ann", "carl" }));
            // This removes the profiles of anna and bob, so the GetAllProfiles call that follows
            // prints an empty list.
            Console.WriteLine("DeleteProfiles(all that are left): " + ProfileManager.DeleteProfiles(ProfileManager.GetAllProfiles(ProfileAuthenticationOption.All)));
            PrintProfiles("GetAllProfiles", ProfileManager.GetAllProfiles(ProfileAuthenticationOption.All));

            // The cache framework's part: two servers' handlers on the one database of the
            // cacheDependency settings.
            CacheDependencyElement cache = ConfigHelper.Handler.CacheDependency;
            if (cache.Mode == CacheDependancyMode.InDatabase)
            {
                // Both handlers use the same connection string, so they stand for two servers that
                // share one database. Each one checks it every CheckExpriredInterval.
                DatabaseCacheDependencyHandler serverA = new DatabaseCacheDependencyHandler(cache.CheckExpriredInterval, cache.ConnectionStringName);
                DatabaseCacheDependencyHandler serverB = new DatabaseCacheDependencyHandler(cache.CheckExpriredInterval, cache.ConnectionStringName);
                serverA.LocalCacheNotified += delegate(object sender, ExecutedEventArgs e) { Console.WriteLine("Server A's cache hears: " + e.CommandName + " " + e.ItemType.Name + " " + e.ItemID); };
                serverB.LocalCacheNotified += delegate(object sender, ExecutedEventArgs e) { Console.WriteLine("Server B's cache hears: " + e.CommandName + " " + e.ItemType.Name + " " + e.ItemID); };
                serverB.CustomEvent += delegate(object sender, EventArgs e) { Console.WriteLine("Server B's CustomEvent: " + ((ExecutedEventArgs)e).CommandName); };

                serverA.Notifying(1, Roles.Provider, new ExecutedEventArgs("Deleted", Guid.NewGuid(), typeof(Role)));
                // Thread.Sleep takes milliseconds. Waiting three check intervals gives both
                // handlers time to see the notification before the next one is sent and before
                // Main returns.
                Thread.Sleep(3 * cache.CheckExpriredInterval);
                serverA.NotifyCustomEvent(2, "MenusChanged", Guid.NewGuid(), typeof(Role).FullName);
                Thread.Sleep(3 * cache.CheckExpriredInterval);
            }

            // The code generator's part: it hands the phases of the Title property to the
            // generator of its attribute, which adds the localized accessors.
            CodeMemberProperty title = new CodeMemberProperty();
            title.Name = "Title";
            title.Type = new CodeTypeReference(typeof(string));
            title.Attributes = MemberAttributes.Public;
            PropertyGenerator generator = FieldValueAttribute.GetValueType(typeof(Article), "Title").PropertyGenerator();
            // Both phases work on the same CodeMemberProperty, so the getter and setter statements
            // the generator adds end up in the one member printed below.
            generator.InitializePhase(new BeforeReturnValue(title), null);
            generator.InitializePhase(new BeforeSetValue(title), null);
            Console.WriteLine("Generated localized property:");
            new CSharpCodeProvider().GenerateCodeFromMember(title, Console.Out, new CodeGeneratorOptions());
        }

        private static void SaveProfile(string userName, string nickname, int age, bool newsletter, double rating, DateTime birthday)
        {
            ProfileBase profile = ProfileBase.Create(userName, true);
            profile["Nickname"] = nickname;
            profile["Age"] = age;
            profile["Newsletter"] = newsletter;
            profile["Rating"] = rating;
            profile["Birthday"] = birthday;
            profile.Save();
        }

        private static void PrintProfiles(string what, ProfileInfoCollection profiles)
        {
            string[] names = new string[profiles.Count];
            int i = 0;
            // Fills names in the collection's own order; i can't pass Count because the array was
            // sized from it.
            foreach (ProfileInfo profile in profiles)
                names[i++] = profile.UserName;
            Print(what, names);
        }

        private static void Print(string what, string[] values)
        {
            // An empty array joins to an empty string, so an empty result prints as just the label
            // and a colon.
            Console.WriteLine(what + ": " + string.Join(", ", values));
        }
    }
}
