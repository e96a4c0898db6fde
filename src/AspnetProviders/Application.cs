/*
 * Maps one row of telerik_Applications and scopes users, roles and profiles to it. The static
 * GetApplication finds a row by lowered name, or creates and commits one, and returns the instance
 * whose provider the other helpers then use. Most lookups set this row's ApplicationId on a query
 * object, load it, and return the query itself as the result list. The rest implements the
 * mapper's interfaces: current column values live in _fld__ fields and last loaded or committed
 * values in _org__ fields, and the load, save, verify, join and leave callbacks move values
 * between the two.
 */
namespace Telerik.DataAccess.AspnetProviders {
   using System;
   using System.Collections.Generic;
   using System.Diagnostics.CodeAnalysis;
   using System.ComponentModel;
   using System.Web.Profile;
   using Nolics.ORMapper.Base;
   
   
   /// <summary>The object class Application.<BR />
   ///  </summary>
   [NObject(TableName="telerik_Applications")]
   [DataSource()]
   public class Application : IOdbClass, IOdbView, INotifyPropertyChanged {
      
      /// <summary>
      /// Filled by the mapper helper through ref parameters in Create, Attach and LoadDSData;
      /// OdbProvider and every query helper below read it, so the instance must come from one of
      /// those paths before its helpers reach the database.
      /// </summary>
      private OdbDataProvider nn_provider;
      
      private ObDataCache nn_cache;
      
      private Transaction nn_transaction;
      
      /// <summary>
      /// Object state, changed only through ref by the helper calls in Create, Attach, load,
      /// Delete, Undelete, Join and Leave.
      /// </summary>
      private OdbObjectStates nn_state;
      
      /// <summary>
      /// Each mapped column has a _fld__ and _org__ pair: _fld__ is the current value, and _org__
      /// is the value as of the last load or commit, which nn_undo copies back and nn_committed
      /// overwrites.
      /// </summary>
      private Guid _fld__ApplicationId;
      
      private Guid _org__ApplicationId;
      
      private string _fld__ApplicationName;
      
      private string _org__ApplicationName;
      
      private string _fld__LoweredApplicationName;
      
      private string _org__LoweredApplicationName;
      
      private string _fld__Description;
      
      private string _org__Description;
      
      /// <summary>
      /// Backing delegate for PropertyChanged; add and remove change it under a synchronized lock,
      /// and FirePropertyChanged hands it to the helper.
      /// </summary>
      private PropertyChangedEventHandler PropertyChanged_DECL;
   
      /// <summary>
      /// Registers the new user for creation in the caller's transaction, or in a fresh one when
      /// tran is null, but does not commit; the caller must commit, for example through
      /// CommitChanges on the returned user.
      /// </summary>
      internal User CreateUser(string username, Guid userId, Transaction tran)
      {
         User user = new User(this, username, userId);
         if (tran == null)
            tran = new Transaction();
         tran.Create(user, OdbProvider);
         return user;
      }

      /// <summary>
      /// Always uses a new transaction and leaves it uncommitted, so the caller must pass the
      /// returned role to CommitChanges.
      /// </summary>
      internal Role CreateRole(string roleName)
      {
         Role role = new Role(this, roleName);
         Transaction tran = new Transaction();
         tran.Create(role, OdbProvider);
         return role;
      }
      
      /// <summary>
      /// Commits whatever transaction the object has joined, such as the one opened by CreateUser
      /// or CreateRole; when the object is in none, nothing happens.
      /// </summary>
      internal void CommitChanges(IOdbClass obj)
      {
         Transaction tran = obj.CurrentTransaction;
         if (tran != null)
         {
            tran.Commit();
         }
      }

      /// <summary>
      /// The name is lowercased before the query, so callers may pass any casing; a null name
      /// throws. The first row is returned, or null when nothing matches.
      /// </summary>
      internal User GetUserByName(string userName)
      {
         GetUserByNameQry qry = new GetUserByNameQry();
         qry.Provider = OdbProvider;
         qry.Application = ApplicationId;
         qry.UserName = userName.ToLower();
         qry.Load();

         if (qry.Count > 0)
         {
            return qry[0];
         }
         return null;
      }

      /// <summary>
      /// Builds a throwaway User that carries only the key and loads it through the current cache.
      /// Unlike the other lookups, no application filter is applied.
      /// </summary>
      internal User GetUserByPrimaryKey(Guid id)
      {
         User user = new User();
         user.UserId = id;
         return (User) OdbClass.LoadByPrimaryKey(user, OdbProvider, ObDataCache.Current);
      }

      /// <summary>
      /// Returns the loaded query object itself as the list, sorted as GetUsersQuery decides.
      /// </summary>
      internal IList<User> GetAllUsers(string sortExpr)
      {
         Query<User> qry = this.GetUsersQuery(sortExpr);
         qry.Provider = OdbProvider;
         qry.LoadAll();
         return qry;
      }

      /// <summary>
      /// The pattern goes to the Like condition as given: it is not lowercased as in GetUserByName,
      /// and no wildcards are added.
      /// </summary>
      internal IList<User> FindUsersByName(string usernameToMatch, string sortExpr)
      {
         Query<User> qry = this.GetUsersQuery(sortExpr);
         qry.Provider = OdbProvider;
         qry.AndCondition("LoweredUserName", QueryCondition.Like, usernameToMatch);
         qry.LoadAll();
         return qry;
      }

      internal IList<User> FindUsersByEmail(string emailToMatch, string sortExpr)
      {
         Query<User> qry = this.GetUsersQuery(sortExpr);
         qry.Provider = OdbProvider;
         qry.AndCondition("LoweredEmail", QueryCondition.Like, emailToMatch);
         qry.LoadAll();
         return qry;
      }

      /// <summary>
      /// The activity date is passed straight to the stored query; rows are limited to this
      /// application.
      /// </summary>
      internal IList<User> GetUsersByActivity(DateTime activityDate)
      {
         GetUsersByActivityQry qry = new GetUsersByActivityQry();
         qry.Provider = OdbProvider;
         qry.Application = ApplicationId;
         qry.ActivityDate = activityDate;
         qry.LoadAll();

         return qry;
      }

      /// <summary>
      /// Same shape as GetUserByName: lowercases roleName, then returns the first match or null.
      /// </summary>
      internal Role GetRole(string roleName)
      {
         GetRoleByNameQry qry = new GetRoleByNameQry();
         qry.Provider = OdbProvider;
         qry.Application = ApplicationId;
         qry.RoleName = roleName.ToLower();
         qry.Load();

         if (qry.Count > 0)
         {
            return qry[0];
         }
         return null;
      }

      internal IList<Role> GetAllRoles()
      {
         GetAllRolesQry qry = new GetAllRolesQry();
         qry.Provider = OdbProvider;
         qry.Application = ApplicationId;
         qry.LoadAll();
         return qry;
      }

      /// <summary>
      /// Neither roleName nor usernameToMatch is lowercased here; both go to the query unchanged.
      /// </summary>
      internal IList<UsersInRole> FindUsersInRole(string usernameToMatch, string roleName)
      {
         FindUsersInRoleQry qry = new FindUsersInRoleQry();
         qry.Provider = OdbProvider;
         qry.Application = ApplicationId;
         qry.RoleName = roleName;
         qry.Username = usernameToMatch;
         qry.LoadAll();

         return qry;
      }

      /// <summary>
      /// DateTime.MinValue marks "no activity filter" for the overload below.
      /// </summary>
      internal IList<Profile> GetAllProfiles(ProfileAuthenticationOption authenticationOption, int pageIndex, int pageSize, out int totalRecords)
      {
         return this.GetAllProfiles(authenticationOption, pageIndex, pageSize, out totalRecords, DateTime.MinValue);
      }

      /// <summary>
      /// Anonymous sets IsAnonymous to true and Authenticated sets it to false; any other option
      /// leaves it unset. The full set is loaded first so that totalRecords counts every match, and
      /// only then is a page loaded when one is asked for.
      /// </summary>
      internal IList<Profile> GetAllProfiles(ProfileAuthenticationOption authenticationOption, int pageIndex, int pageSize, out int totalRecords, DateTime activityDate)
      {
         GetAllProfilesQry qry = new GetAllProfilesQry();
         qry.Provider = OdbProvider;
         qry.Application = ApplicationId;
         if (authenticationOption == ProfileAuthenticationOption.Anonymous)
         {
            qry.IsAnonymous = true;
         }
         else if (authenticationOption == ProfileAuthenticationOption.Authenticated)
         {
            qry.IsAnonymous = false;
         }
         // MinValue is the sentinel from the shorter overload, so no date is set on the query.
         if (!activityDate.Equals(DateTime.MinValue))
         {
            qry.ActivityDate = activityDate;
         }
         qry.LoadAll();
         totalRecords = qry.Count;

         // The full set is kept only when pageSize is int.MaxValue and pageIndex is 0. Otherwise
         // the page is reloaded: pageIndex 2 with pageSize 10 gives Load(10, 20), which skips 20
         // rows and returns the next 10.
         if (pageSize < int.MaxValue || pageIndex > 0)
         {
            qry.Load(pageSize, pageIndex * pageSize);
         }

         return qry;
      }

      internal IList<Profile> FindProfilesByUserName(ProfileAuthenticationOption authenticationOption, string username, int pageIndex, int pageSize, out int totalRecords)
      {
         return this.FindProfilesByUserName(authenticationOption, username, pageIndex, pageSize, out totalRecords, DateTime.MinValue);
      }

      /// <summary>
      /// Same filtering and paging as GetAllProfiles, with the username also set on the query.
      /// </summary>
      internal IList<Profile> FindProfilesByUserName(ProfileAuthenticationOption authenticationOption, string username, int pageIndex, int pageSize, out int totalRecords, DateTime activityDate)
      {
         FindProfilesByUserNameQry qry = new FindProfilesByUserNameQry();
         qry.Provider = OdbProvider;
         qry.Application = ApplicationId;
         if (authenticationOption == ProfileAuthenticationOption.Anonymous)
         {
            qry.IsAnonymous = true;
         }
         else if (authenticationOption == ProfileAuthenticationOption.Authenticated)
         {
            qry.IsAnonymous = false;
         }
         if (!activityDate.Equals(DateTime.MinValue))
         {
            qry.ActivityDate = activityDate;
         }
         qry.Username = username;
         qry.LoadAll();
         totalRecords = qry.Count;

         if (pageSize < int.MaxValue || pageIndex > 0)
         {
            qry.Load(pageSize, pageIndex * pageSize);
         }

         return qry;
      }

      /// <summary>
      /// Looks the row up by lowered name, and GetApplicationQry returns at most one row. When
      /// nothing is found, a new row is committed at once with a fresh Guid, the caller's casing in
      /// ApplicationName and the lowered form in the uniquely indexed LoweredApplicationName. For
      /// example, "MyApp" is stored with LoweredApplicationName "myapp".
      /// </summary>
      internal static Application GetApplication(string name, OdbDataProvider odbProvider)
      {
         string loweredName = name.ToLower();
         Application application;
         GetApplicationQry qry = new GetApplicationQry();
         qry.Provider = odbProvider;
         qry.Name = loweredName;
         qry.Load();
         if (qry.Count == 1)
         {
            application = qry[0];
         }
         else
         {
            application = new Application();
            application.ApplicationId = Guid.NewGuid();
            application.ApplicationName = name;
            application.LoweredApplicationName = loweredName;
            Transaction tran = new Transaction();
            tran.Create(application, odbProvider);
            tran.Commit();
         }
         return application;
      }

      
      /// <summary>
      /// Builds the dynamic user query that the three user-list helpers share. It always filters on
      /// this ApplicationId, uses sortExps verbatim when given, and otherwise sorts by "UserName
      /// ASC".
      /// </summary>
      private Query<User> GetUsersQuery(string sortExps)
      {
         GetUsersDyn qry = new GetUsersDyn();
         qry.Provider = OdbProvider;
         qry.AndCondition("ApplicationId", QueryCondition.Equal, ApplicationId);
         if (!String.IsNullOrEmpty(sortExps))
         {
            qry.OrderBy = sortExps;
         }
         else
         {
            qry.OrderBy = "UserName ASC";
         }

         return qry;
      }
      
      internal OdbDataProvider OdbProvider {
         get {
            return nn_provider;
         }
      }
      
      /// <summary>Construct a new Application.<BR />
      ///  </summary>
      public Application() {
         // The helper prepares the mapper's internal state; the Guid stays empty until it is set,
         // as GetApplication does.
         OdbClassHelper.ContructClass(this);
      }
      
      OdbDataProvider IOdbView.Provider {
         get {
            return nn_provider;
         }
      }
      
      ObDataCache IOdbView.Cache {
         get {
            return nn_cache;
         }
      }
      
      OdbObjectStates IOdbClass.CurrentState {
         get {
            return nn_state;
         }
      }
      
      Transaction IOdbClass.CurrentTransaction {
         get {
            return nn_transaction;
         }
      }
      
      /// <summary>
      /// The primary key setter uses CheckCPAssign, while the other columns use CheckAssign.
      /// </summary>
      [GuidValue]
      [NControlProperty(NControlPropertyTypes.PrimaryKey)]
      public virtual Guid ApplicationId {
         get {
            return _fld__ApplicationId;
         }
         set {
            OdbClassHelper.CheckCPAssign(this, "ApplicationId", _fld__ApplicationId, value);
            _fld__ApplicationId = value;
            FirePropertyChanged("ApplicationId");
         }
      }
      
      [StringValue(Length=250, Mandatory=true)]
      public virtual string ApplicationName {
         get {
            return _fld__ApplicationName;
         }
         set {
            OdbClassHelper.CheckAssign(this, "ApplicationName", _fld__ApplicationName, value);
            _fld__ApplicationName = value;
            FirePropertyChanged("ApplicationName");
         }
      }
      
      [StringValue(Length=250, Mandatory=true)]
      [Index("memb_App_idx", Unique=true)]
      private string LoweredApplicationName {
         get {
            return _fld__LoweredApplicationName;
         }
         set {
            OdbClassHelper.CheckAssign(this, "LoweredApplicationName", _fld__LoweredApplicationName, value);
            _fld__LoweredApplicationName = value;
            FirePropertyChanged("LoweredApplicationName");
         }
      }
      
      [StringValue(Length=256)]
      public virtual string Description {
         get {
            return _fld__Description;
         }
         set {
            OdbClassHelper.CheckAssign(this, "Description", _fld__Description, value);
            _fld__Description = value;
            FirePropertyChanged("Description");
         }
      }
      
      public event PropertyChangedEventHandler PropertyChanged {
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         add {
            PropertyChanged_DECL = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(PropertyChanged_DECL, value)));
         }
         [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
         remove {
            PropertyChanged_DECL = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(PropertyChanged_DECL, value)));
         }
      }
      
      public virtual void FirePropertyChanged(string propertyName) {
         OdbClassHelper.PropertyChanged(PropertyChanged_DECL, this, propertyName);
      }
      
      /// <summary>
      /// An empty Guid means no id has been assigned yet, so the key is built from DBNull instead
      /// of the Guid.
      /// </summary>
      ObKey IOdbClass.GetPrimaryKey() {
         if ((_fld__ApplicationId == new Guid())) {
            return new PrimaryKey(nn_provider, System.DBNull.Value);
         }
         else {
            return new PrimaryKey(nn_provider, _fld__ApplicationId);
         }
      }
      
      /// <summary>
      /// The order matters: BeginLoadClass, then this class's fields, then EndLoadClass, which
      /// fills state, transaction, provider and cache through ref.
      /// </summary>
      IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo) {
         OdbClassHelper.BeginLoadClass(this, serInfo);
         this.nn_LoadDSData(serInfo);
         return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
      }
      
      /// <summary>Load custom data<BR />
      ///  </summary>
      [System.Diagnostics.DebuggerStepThrough()]
      protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo) {
         // Each column is read twice, and the flag selects whether the value goes to the _fld__
         // field or to its _org__ twin.
         _fld__ApplicationId = ((Guid)(GuidValueAttribute.ValueFromDS(serInfo.GetValue("ApplicationId", false))));
         _org__ApplicationId = ((Guid)(GuidValueAttribute.ValueFromDS(serInfo.GetValue("ApplicationId", true))));
         _fld__ApplicationName = ((string)(serInfo.GetValue("ApplicationName", false)));
         _org__ApplicationName = ((string)(serInfo.GetValue("ApplicationName", true)));
         _fld__LoweredApplicationName = ((string)(serInfo.GetValue("LoweredApplicationName", false)));
         _org__LoweredApplicationName = ((string)(serInfo.GetValue("LoweredApplicationName", true)));
         _fld__Description = ((string)(serInfo.GetValue("Description", false)));
         _org__Description = ((string)(serInfo.GetValue("Description", true)));
      }
      
      void IOdbView.LoadedDSData(GroupLoader loader) {
         nn_LoadedDSData(loader);
      }
      
      /// <summary>LoadedDSData.<br />
      ///  This method is called at the end of a object load.<br />
      ///  </summary>
      protected virtual void nn_LoadedDSData(GroupLoader loader) {
      }
      
      void IOdbView.SaveDSData(OdbSerializationSave serInfo) {
         OdbClassHelper.SaveClass(this, serInfo);
         this.nn_SaveDSData(serInfo);
      }
      
      /// <summary>SaveDSData fills the serInfo object with custom data.<br />
      ///  </summary>
      protected virtual void nn_SaveDSData(OdbSerializationSave serInfo) {
         // Writes each current value together with its original so the mapper can compare them;
         // the Guids go through the same DS conversion used when loading.
         serInfo.SetValue("ApplicationId", this, GuidValueAttribute.ValueToDS(_fld__ApplicationId), GuidValueAttribute.ValueToDS(_org__ApplicationId), typeof(Guid));
         serInfo.SetValue("ApplicationName", this, _fld__ApplicationName, _org__ApplicationName, typeof(string));
         serInfo.SetValue("LoweredApplicationName", this, _fld__LoweredApplicationName, _org__LoweredApplicationName, typeof(string));
         serInfo.SetValue("Description", this, _fld__Description, _org__Description, typeof(string));
      }
      
      /// <summary>Create.<br />
      ///  Creates the object and all linked new objects.<br />
      ///  </summary>
      public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache) {
         // Copies the current values into the originals first, so an undo after create restores
         // the values as they were at creation.
         this.nn_committed();
         OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
      }
      
      void IOdbClass.Undelete() {
         OdbClassHelper.UndeleteClass(this, ref nn_state);
      }
      
      void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache) {
         OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
      }
      
      /// <summary>Delete a object.<br />
      ///  </summary>
      public virtual void Delete() {
         // Runs the overridable hook before the helper marks the object deleted.
         this.nn_DeleteObject();
         OdbClassHelper.DeleteClass(this, ref nn_state);
      }
      
      protected virtual void nn_DeleteObject() {
      }
      
      /// <summary>
      /// The helper checks run first, then the column rules; any exception from nn_verifyData
      /// propagates out of BeginCommit.
      /// </summary>
      void IOdbClass.BeginCommit() {
         OdbClassHelper.VerifyClass(this);
         this.nn_verifyData();
      }
      
      /// <summary>Verify the custom data.<br />
      ///  Verify that the length of the strings is not too long and that not a mandatory<br />
      ///  string is null.<br />
      ///  </summary>
      protected virtual void nn_verifyData() {
         // ApplicationName and LoweredApplicationName are mandatory and capped at 250 characters,
         // and Description may be null but is capped at 256, matching the StringValue attributes.
         // A 251-character name throws LengthException, and a null name throws MandatoryException.
         if ((ApplicationName != null)) {
            if ((ApplicationName.Length > 250)) {
               throw new LengthException("ApplicationName", 250);
            }
         }
         else {
            throw new MandatoryException("ApplicationName");
         }
         if ((LoweredApplicationName != null)) {
            if ((LoweredApplicationName.Length > 250)) {
               throw new LengthException("LoweredApplicationName", 250);
            }
         }
         else {
            throw new MandatoryException("LoweredApplicationName");
         }
         if (((Description != null) 
                     && (Description.Length > 256))) {
            throw new LengthException("Description", 256);
         }
      }
      
      void IOdbClass.Join(Transaction tran) {
         OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
      }
      
      /// <summary>
      /// After the helper leaves the transaction, an undo restores the originals and a commit makes
      /// the current values the new originals.
      /// </summary>
      void IOdbClass.Leave(Transaction tran, bool undo) {
         OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
         if (undo) {
            this.nn_undo();
         }
         else {
            this.nn_committed();
         }
      }
      
      /// <summary>Called when a transaction is aborted.<BR />
      ///  </summary>
      protected virtual void nn_undo() {
         _fld__ApplicationId = _org__ApplicationId;
         _fld__ApplicationName = _org__ApplicationName;
         _fld__LoweredApplicationName = _org__LoweredApplicationName;
         _fld__Description = _org__Description;
      }
      
      /// <summary>Called when a transaction is committed.<BR />
      ///  </summary>
      protected virtual void nn_committed() {
         _org__ApplicationId = _fld__ApplicationId;
         _org__ApplicationName = _fld__ApplicationName;
         _org__LoweredApplicationName = _fld__LoweredApplicationName;
         _org__Description = _fld__Description;
      }
      
      ObKey IOdbClass.GetForeignKey(int index) {
         return this.nn_GetForeignKey(index);
      }
      
      ObKey IOdbClass.GetForeignKey(Type keyType) {
         return this.nn_GetForeignKey(keyType);
      }
      
      /// <summary>
      /// Application has no foreign keys, so both lookups return null.
      /// </summary>
      protected virtual ObKey nn_GetForeignKey(int index) {
         return null;
      }
      
      protected virtual ObKey nn_GetForeignKey(Type keyType) {
         return null;
      }
      
      /// <summary>The primary key for Application.<BR />
   /// Used when using the LoadByPrimaryKey method.<BR />
      ///  </summary>
      public class PrimaryKey : ObKey {
         
         /// <summary>
         /// The single key column; equality and hashing use only this value.
         /// </summary>
         private Guid f__ApplicationId;
         
         /// <summary>The constructor used when creating new keys.<BR />
         ///  </summary>
         public PrimaryKey(OdbDataProvider _provider, Guid p__ApplicationId) : 
                 base(_provider) {
            this.f__ApplicationId = p__ApplicationId;
         }
         
         /// <summary>The constructor used when creating new keys from another key object.<BR />
         ///  </summary>
         public PrimaryKey(ObKey key) : 
                 base(key) {
            // Reads the first value of the other key as the Guid.
            object[] keys = key.Keys();
            this.f__ApplicationId = ((Guid)(keys[0]));
         }
         
         /// <summary>The constructor used when creating new keys from the primary key.<BR />
         ///  </summary>
         public PrimaryKey(OdbDataProvider _provider, DBNull _null) : 
                 base(_provider, _null) {
         }
         
         /// <summary>
         /// Keys are compared by Guid value alone.
         /// </summary>
         protected override bool KeysEqual(ObKey key) {
            return (this.f__ApplicationId == ((PrimaryKey)(key)).f__ApplicationId);
         }
         
         /// <summary>
         /// Hashes the same Guid that KeysEqual compares, so equal keys hash alike.
         /// </summary>
         protected override int KeysHash() {
            return (this.f__ApplicationId.GetHashCode());
         }
         
         /// <summary>Get the keys that make up the primary key.<BR />
         ///  </summary>
         public override object[] Keys() {
            return new object[] {
                    this.f__ApplicationId};
         }
      }
   }
}
