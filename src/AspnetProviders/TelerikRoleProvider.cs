/*
 * Manages ASP.NET roles and user-role membership through the same object-relational data layer as
 * the profile provider. Initialize checks the configuration, binds the data provider and upgrades
 * the database, and Application resolves the application record for ApplicationName on first use.
 * Role creation, lookup and deletion go through that record. Adding or removing users for roles
 * runs over every role/user pair in one transaction, skips names that are not found, and
 * afterwards calls DataConnection.InitWebRequest. FindUsersInRole and GetUsersInRole throw
 * ProviderException for a missing role, while the other lookups return false or an empty array.
 */
namespace Telerik.DataAccess.AspnetProviders {
    using System;
    using System.Collections.Specialized;
    using System.Collections;
    using System.Collections.Generic;
    using System.Configuration.Provider;
    using System.Web;
    using System.Web.Security;

    using Nolics.ORMapper.Base;

    using System.Data.Common;

    using Telerik.DataAccess;

    public class TelerikRoleProvider : RoleProvider {
        /// <summary>
        /// Cached application record, reset by the ApplicationName setter and loaded again by
        /// Application with odbProvider, so Initialize must run first.
        /// </summary>
        private Application _application = null;
        OdbDataProvider odbProvider;

        #region Properties
        public Application Application {
            get {
                if (_application == null) {
                    _application = Application.GetApplication(ApplicationName, odbProvider);
                }
                return _application;
            }
        }
        #endregion

        #region Initialization
        string _AppName;

        /// <summary>
        /// Unlike the profile provider, a null config is rejected before use, and the application
        /// name is checked before the connection string.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config) {
            if (config == null)
                throw new ArgumentNullException("config");

            if (string.IsNullOrEmpty(name))
                name = "TelerikRoleProvider";

            if (string.IsNullOrEmpty(config["description"])) {
                config.Remove("description");
                config.Add("description", Telerik.DataAccess.Resources.Messages.RoleProviderForNolics);
            }

            // Initialize the abstract base class.
            base.Initialize(name, config);

            // Initialize default app name
            _AppName = config["applicationName"];
            if (String.IsNullOrEmpty(_AppName))
                _AppName = SecUtility.GetDefaultAppName();

            // Names longer than 255 characters are rejected, as in the profile provider.
            if (_AppName.Length > 255) {
                throw new ProviderException(string.Format(Telerik.DataAccess.Resources.Messages.ParameterTooLong, "ApplicationName", 255));
            }

            string connectionStringName = config["connectionStringName"];

            if (String.IsNullOrEmpty(connectionStringName))
                throw new
                    ProviderException(Telerik.DataAccess.Resources.Messages.ConnectionStringNameNotSpecified);


            // The data layer is set up with this assembly before the connection is bound.
            Nolics.ORMapper.Base.DataConnection.Initialize(false, this.GetType().Assembly);

            odbProvider = NolicsHelper.SetConnection(connectionStringName);



            // Start removing config settings.
            config.Remove("connectionStringName");
            config.Remove("applicationName");
            config.Remove("description");

            // Only the first unrecognized attribute left after removing the known keys is
            // reported.
            if (config.Count > 0) {
                string attribUnrecognized = config.GetKey(0);
                if (!String.IsNullOrEmpty(attribUnrecognized))
                    throw new ProviderException(String.Format(Telerik.DataAccess.Resources.Messages.ProviderUnrecognizedAttribute, attribUnrecognized));
            }
            // The database upgrade runs only after every setting has been accepted.
            NolicsHelper.UpgradeDatabase(odbProvider);
        }
        #endregion
        #region RoleProvider overriden methods

        public override string ApplicationName {
            get {
                return _AppName;
            }

            set {
                // Changing the name clears the cached record; setting the same name does nothing.
                if (_AppName != value) {
                    _AppName = value;
                    _application = null;
                }
            }
        }

        public override void CreateRole(string roleName) {
            // CheckParameter validates the name against a 255-character limit and may replace it
            // through ref, so the checked value is the one used below.
            SecUtility.CheckParameter(ref roleName, true, true, true, 255, "roleName");

            // An existing role with this name raises ProviderException before anything is created.
            Role tr = Application.GetRole(roleName);
            if (tr != null) {
                throw new ProviderException(string.Format(Telerik.DataAccess.Resources.Messages.RoleAlreadyExists, roleName));
            }

            try {
                // The role is created through the application record and then persisted by
                // CommitChanges.
                tr = Application.CreateRole(roleName);
                Application.CommitChanges(tr);
            } catch {
                throw;
            }
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole) {
            SecUtility.CheckParameter(ref roleName, true, true, true, 255, "roleName");
            Role tr = Application.GetRole(roleName);
            // A missing role returns false instead of throwing.
            if (tr == null)
                return false;

            // With throwOnPopulatedRole false, a role that still has users is deleted anyway.
            if (throwOnPopulatedRole && tr.Users.Count > 0) {
                throw new ProviderException(string.Format(Telerik.DataAccess.Resources.Messages.RoleNotEmpty, roleName));
            }

            try {
                Transaction t = new Transaction();
                t.Join(tr);
                tr.Delete();
                t.Commit();
            } catch {
                throw;
            }

            return true;
        }

        public override string[] FindUsersInRole(string roleName,
                                                 string usernameToMatch) {
            // A missing role raises ProviderException; name matching itself is left to
            // Application.FindUsersInRole.
            Role tr = Application.GetRole(roleName);
            if (tr == null) {
                throw new ProviderException(string.Format(Telerik.DataAccess.Resources.Messages.RoleNotFound, roleName));
            }

            ArrayList users = new ArrayList();
            IList<UsersInRole> uirList = Application.FindUsersInRole(usernameToMatch, roleName);
            foreach (UsersInRole r in uirList) {
                users.Add(r.User_lnk.UserName);
            }
            return (string[])users.ToArray(typeof(string));
        }

        public override string[] GetAllRoles() {
            ArrayList rNames = new ArrayList();
            IList<Role> roles = Application.GetAllRoles();
            foreach (Role role in roles) {
                rNames.Add(role.RoleName);
            }

            return (string[])rNames.ToArray(typeof(string));
        }

        public override string[] GetRolesForUser(string username) {
            // An unknown user gets an empty array, not an exception.
            User user = Application.GetUserByName(username);
            if (user != null) {
                return user.GetRoles();
            }
            return new string[0];
        }

        public override string[] GetUsersInRole(string roleName) {
            Role role = Application.GetRole(roleName);
            if (role == null) {
                throw new ProviderException(string.Format(Telerik.DataAccess.Resources.Messages.RoleNotFound, roleName));
            }

            return role.GetUsers();
        }

        public override bool IsUserInRole(string username, string roleName) {
            User user = Application.GetUserByName(username);
            Role role = Application.GetRole(roleName);
            if (user != null && role != null) {
                // Membership is tested by loading the UsersInRole row through its user and role
                // ids; an unknown user or role gives false.
                return OdbClass.LoadByPrimaryKey(
                    new UsersInRole { UserId = user.UserId, RoleId = role.RoleId }
                    ) != null;
            }

            return false;
        }

        public override void
            AddUsersToRoles(string[] usernames, string[] roleNames) {
            // All pairs share one transaction committed once; for 2 users and 3 existing roles up
            // to 6 memberships are added, and unknown roles or users are skipped.
            Transaction tr = new Transaction();

            foreach (string roleName in roleNames) {
                Role role = Application.GetRole(roleName);
                if (role != null) {
                    foreach (string username in usernames) {
                        User user = Application.GetUserByName(username);
                        if (user != null) {
                            role.AddUser(user, tr);
                        }
                    }
                }
            }

            tr.Commit();
            // Runs after the commit of the membership changes.
            DataConnection.InitWebRequest();
        }

        public override void
            RemoveUsersFromRoles(string[] usernames, string[] roleNames) {
            Transaction tr = new Transaction();

            foreach (string roleName in roleNames) {
                Role role = Application.GetRole(roleName);
                if (role != null) {
                    foreach (string username in usernames) {
                        User user = Application.GetUserByName(username);
                        if (user != null) {
                            UsersInRole uir = new UsersInRole();
                            uir.RoleId = role.RoleId;
                            uir.UserId = user.UserId;
                            // Only memberships that exist are loaded and deleted; each one is also
                            // removed from the role's Users collection.
                            uir = (UsersInRole)OdbClass.LoadByPrimaryKey(uir);
                            if (uir != null) {
                                tr.Join(uir);
                                uir.Delete();
                                role.Users.Remove(uir);
                            }
                        }
                    }
                }
            }

            tr.Commit();
            DataConnection.InitWebRequest();
        }

        /// <summary>
        /// True when the application record finds a role with this name.
        /// </summary>
        public override bool RoleExists(string roleName) {
            return Application.GetRole(roleName) != null;
        }
        #endregion
    }

}
