using System;
using System.IO;
using System.Web.Security;
using Nolics.ORMapper.Base;
using Telerik.DataAccess.AspnetProviders;
using Telerik.DataAccess.Providers;

namespace Telerik.DataAccess.Example
{
    /// <summary>
    /// A console host that uses the providers registered in App.config as a web application would,
    /// through System.Web's own Roles class.
    /// </summary>
    public static class Program
    {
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
            Roles.RemoveUserFromRole("bob", "Editors");
            Print("GetAllRoles", Roles.GetAllRoles());
            Print("GetRolesForUser(ann)", Roles.GetRolesForUser("ann"));
            Print("GetUsersInRole(Editors)", Roles.GetUsersInRole("Editors"));
            Console.WriteLine("IsUserInRole(bob, Editors): " + Roles.IsUserInRole("bob", "Editors"));
            Print("FindUsersInRole(Editors, an%)", Roles.Provider.FindUsersInRole("Editors", "an%"));
            Console.WriteLine("RoleExists(Admins): " + Roles.RoleExists("Admins"));
            try
            {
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
            users.Load(2, 0, out total);
            string[] page = new string[users.Count];
            for (int i = 0; i < users.Count; i++)
                page[i] = users[i].UserName;
            Print("PagingQuery<User> page 1 of size 2, total " + total, page);
        }

        private static void Print(string what, string[] values)
        {
            Console.WriteLine(what + ": " + string.Join(", ", values));
        }
    }
}
