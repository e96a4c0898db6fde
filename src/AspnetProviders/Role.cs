/*
 * Maps a role row of the telerik_Roles table to an object that keeps each column's current value
 * in a _fld__ field and its last committed value in an _org__ field. Every property setter checks
 * the assignment through OdbClassHelper and then raises PropertyChanged. Loading fills both sets
 * of fields, saving passes both to the store, and leaving a transaction either restores the
 * committed values or takes the current ones as the new baseline. VerifyObject either deletes the
 * role's UsersInRole links when the role is marked deleted or refreshes LoweredRoleName. Users are
 * reached through Relation__Users, a collection of UsersInRole links keyed by this role's primary
 * key, while Application is a link resolved from ApplicationId.
 */
using System;
using Nolics.ORMapper.Base;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Telerik.DataAccess.AspnetProviders;

namespace Telerik.DataAccess.AspnetProviders {

    /// <summary>
    /// Declares a query over User that adds no members of its own, so everything comes from the
    /// Query&lt;User&gt; base.
    /// </summary>
    class GetUsersDyn : Nolics.ORMapper.Base.Query<User> { }

    /// <summary>
    /// The unique index Role_idx spans ApplicationId and LoweredRoleName (Order = 1). Because
    /// VerifyObject lower-cases RoleName into LoweredRoleName, two roles in one application whose
    /// names differ only in letter case collide on this index.
    /// </summary>
    [NObject(TableName = "telerik_Roles")]
    [DataSource]
    public class Role : IOdbEventVerify, IOdbClass, IOdbView, INotifyPropertyChanged
    {
        /// <summary>
        /// These four fields are written only through the ref parameters handed to OdbClassHelper
        /// in Create, Attach, LoadDSData, Undelete, Delete, Join and Leave. The explicit IOdbView
        /// and IOdbClass properties below only read them.
        /// </summary>
        private OdbDataProvider nn_provider;
        private ObDataCache nn_cache;
        private Transaction nn_transaction;
        private OdbObjectStates nn_state;
        /// <summary>
        /// Each _fld__/_org__ pair holds a current value and a committed value. nn_committed copies
        /// current to committed, nn_undo copies committed back, and nn_SaveDSData sends both to the
        /// store.
        /// </summary>
        private Guid _fld__RoleId;
        private Guid _org__RoleId;
        private Guid _fld__ApplicationId;
        private Guid _org__ApplicationId;
        /// <summary>
        /// Caches the resolved Application. It is unresolved whenever ApplicationId changes, is
        /// reloaded or is undone, so the next read of Application resolves again.
        /// </summary>
        private LinkToValue<Application> _fld__Application;
        private String _fld__RoleName;
        private String _org__RoleName;
        private String _fld__LoweredRoleName;
        private String _org__LoweredRoleName;
        private String _fld__Description;
        private String _org__Description;
        /// <summary>
        /// Created on first use by Users or Users_static, and replaced by a fresh relation with
        /// fLoaded false on every load from the data store.
        /// </summary>
        private Relation__Users _fld__Users;

        #region Constructors

        /// <summary>
        /// Assigns a fresh random RoleId and sets Application, whose setter copies the
        /// application's key into ApplicationId. LoweredRoleName is left unset here and is filled
        /// in by VerifyObject.
        /// </summary>
        public Role(Application app, string roleName)
        {
            OdbClassHelper.ContructClass(this);
            this.RoleId = Guid.NewGuid();
            this.Application = app;
            this.RoleName = roleName;
        }

        /// <summary>
        /// Leaves RoleId as the empty Guid, so GetPrimaryKey reports a DBNull key until RoleId is
        /// assigned.
        /// </summary>
        public Role()
        {
            OdbClassHelper.ContructClass(this);
        }

        #endregion

        #region Manual parts

        /// <summary>
        /// Reads Users, which auto-refreshes, and collects the UserName of each link's User_lnk in
        /// relation order. A role with no links yields an empty array.
        /// </summary>
        public string[] GetUsers()
        {
            System.Collections.ArrayList als = new System.Collections.ArrayList();
            foreach (UsersInRole rel in this.Users)
            {
                als.Add(rel.User_lnk.UserName);
            }

            return (string[])(als.ToArray(typeof(string)));
        }

        // Adds a new user.
        public void AddUser(User user, Transaction tran)
        {
            // Unlike Relation__Users.AddMember, which assigns the link objects and calls
            // tran.Create without a provider, this sets the raw key Guids and passes the
            // Application's OdbProvider explicitly.
            UsersInRole newRel = new UsersInRole();
            //NOTE: if not set, the relations will be set to NULL
            newRel.RoleId = this.RoleId;
            newRel.UserId = user.UserId;
            tran.Create(newRel, this.Application.OdbProvider);
        }

        /// <summary>
        /// In the non-deleted branch, RoleName.ToLower uses the current culture. A null RoleName
        /// throws NullReferenceException there rather than the MandatoryException raised by
        /// nn_verifyData.
        /// </summary>
        public void VerifyObject()
        {
            // CurrentState and CurrentTransaction are explicit interface members, so they are
            // reachable only through this IOdbClass reference.
            IOdbClass ao = this;

            // If being deleted, delete the users first.
            if (ao.CurrentState == OdbObjectStates.Deleted)
            {
                // NOTE: accessing the Odb member we also access the RoleId property/
                // So, we better check if we have any users.
                if (this.Users.Count > 0)
                {
                    // Copies the links from Users_static, which skips a second auto-refresh, into
                    // a separate list. The loop then enumerates that copy rather than the relation
                    // while the transaction deletes each link.
                    List<UsersInRole> temp = new List<UsersInRole>(Users_static);
                    foreach (UsersInRole rel in temp)
                    {
                        ao.CurrentTransaction.Delete(rel);
                    }
                }
            }
            else
            {
                // Set the lowered name, we need it for queries
                this.LoweredRoleName = this.RoleName.ToLower();
            }
        }

        #endregion


        #region Properties

        [GuidValue]
        [NControlProperty(NControlPropertyTypes.PrimaryKey)]
        public virtual Guid RoleId
        {
            get { return this._fld__RoleId; }
            set
            {
                // Uses CheckCPAssign, unlike the CheckAssign used by the other columns. The empty
                // Guid stands for "no key" in GetPrimaryKey.
                OdbClassHelper.CheckCPAssign(this, "RoleId", this._fld__RoleId, value);
                this._fld__RoleId = value;
                this.FirePropertyChanged("RoleId");
            }
        }

        [GuidValue]
        [Index("Role_idx", Unique = true)]
        public virtual Guid ApplicationId
        {
            get { return this._fld__ApplicationId; }
            set
            {
                // After storing the new id, the setter unresolves the cached Application and calls
                // UpdateFK for FK__Application, so both the link and the foreign key follow the
                // new value.
                OdbClassHelper.CheckAssign(this, "ApplicationId", this._fld__ApplicationId, value);
                this._fld__ApplicationId = value;
                this.FirePropertyChanged("ApplicationId");
                this._fld__Application.Unresolve();
                OdbClassHelper.UpdateFK(this, typeof(FK__Application));
            }
        }

        [LinkTo(LinkFields = "ApplicationId",
            Indexed = true, Constraint = ConstraintModes.Restricted)]
        public virtual Application Application
        {
            // An empty ApplicationId resolves the link to null. Any other value is resolved
            // through an Application.PrimaryKey built on this role's own provider.
            get
            {
                if (this._fld__ApplicationId == new Guid())
                    this._fld__Application.ResolveNull();
                else
                    this._fld__Application.Resolve(
                        new Application.PrimaryKey(
                            ((IOdbView)this).Provider, this._fld__ApplicationId), this);
                return this._fld__Application.Value;
            }
            set
            {
                // A null value stores the empty Guid. Otherwise the first value of the
                // application's primary key is cast to Guid. Both paths go through the
                // ApplicationId setter, so the unresolve and UpdateFK steps still run.
                OdbClassHelper.CheckLinkAssign(this, "Application", this._fld__Application, value);
                if (value == null)
                    this.ApplicationId = new Guid();
                else
                {
                    Object[] fkvals = ((IOdbClass)value).GetPrimaryKey().Keys();
                    this.ApplicationId = ((Guid)(fkvals[0]));
                }
            }
        }

        /// <summary>
        /// The mandatory flag and the 250-character limit are enforced in nn_verifyData, not in the
        /// setter, so an over-long value is accepted here and fails only at BeginCommit.
        /// </summary>
        [StringValue(Length = 250, Mandatory = true)]
        public virtual String RoleName
        {
            get { return this._fld__RoleName; }
            set
            {
                OdbClassHelper.CheckAssign(this, "RoleName", this._fld__RoleName, value);
                this._fld__RoleName = value;
                this.FirePropertyChanged("RoleName");
            }
        }

        /// <summary>
        /// Normally assigned by VerifyObject from RoleName rather than by callers. Any value set
        /// directly is overwritten there unless the role is being deleted.
        /// </summary>
        [Index("Role_idx", Unique = true, Order = 1)]
        [StringValue(Length = 250, Mandatory = true)]
        public virtual String LoweredRoleName
        {
            get { return this._fld__LoweredRoleName; }
            set
            {
                OdbClassHelper.CheckAssign(this, "LoweredRoleName", this._fld__LoweredRoleName, value);
                this._fld__LoweredRoleName = value;
                this.FirePropertyChanged("LoweredRoleName");
            }
        }

        /// <summary>
        /// Optional. A null Description passes nn_verifyData, and a non-null one may be at most 256
        /// characters.
        /// </summary>
        [StringValue(Length = 256)]
        public virtual String Description
        {
            get { return this._fld__Description; }
            set
            {
                OdbClassHelper.CheckAssign(this, "Description", this._fld__Description, value);
                this._fld__Description = value;
                this.FirePropertyChanged("Description");
            }
        }

        [RelationTo(Transient = true, ChildLinkProperty = "Role_lnk",
            MemberLink = "User_lnk", MemberType = "User")]
        public virtual Relation__Users Users
        {
            // Every read calls DoAutoRefresh with an FK__Role_lnk key built from this role's
            // primary key, so each access may reload the links.
            get
            {
                if (this._fld__Users == null)
                    this._fld__Users = new Relation__Users(
                        this, "Role_lnk", false);
                this._fld__Users.DoAutoRefresh(new UsersInRole.FK__Role_lnk(
                    ((IOdbClass)(this)).GetPrimaryKey()));
                return this._fld__Users;
            }
        }
        public virtual Relation__Users Users_static
        {
            // Returns the same relation object as Users but skips DoAutoRefresh. VerifyObject and
            // nn_LoadedDSData use it to avoid an extra refresh.
            get
            {
                if (this._fld__Users == null)
                    this._fld__Users = new Relation__Users(
                        this, "Role_lnk", false);
                return this._fld__Users;
            }
        }
        #endregion

        #region Properties event plumbing

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual, so a subclass can intercept every change notification raised by the setters.
        /// </summary>
        public virtual void FirePropertyChanged(string propertyName)
        {
            OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName);
        }
        #endregion

        #region Generated members

        OdbDataProvider IOdbView.Provider
        {
            get { return this.nn_provider; }
        }

        ObDataCache IOdbView.Cache
        {
            get { return this.nn_cache; }
        }

        OdbObjectStates IOdbClass.CurrentState
        {
            get { return this.nn_state; }
        }

        Transaction IOdbClass.CurrentTransaction
        {
            get { return this.nn_transaction; }
        }

        ObKey IOdbClass.GetPrimaryKey()
        {
            // A role whose RoleId is still the empty Guid, such as one built with new Role(), gets
            // a key built from DBNull instead of a Guid.
            if (this._fld__RoleId == new Guid())
                return new PrimaryKey(this.nn_provider, DBNull.Value);
            return new PrimaryKey(this.nn_provider, this._fld__RoleId);

        }

        #region Data Store

        IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
        {
            // The order is fixed: BeginLoadClass, then the field reads, then EndLoadClass, which
            // sets state, transaction, provider and cache and returns the view that the caller
            // receives.
            OdbClassHelper.BeginLoadClass(this, serInfo);
            nn_LoadDSData(serInfo);
            return OdbClassHelper.EndLoadClass(this, serInfo, ref this.nn_state, ref this.nn_transaction, ref this.nn_provider, ref this.nn_cache);
        }

        protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
        {
            // Each column is read twice, with false for the current value and true for the
            // committed one, so a loaded object keeps any pending change alongside its baseline.
            this._fld__RoleId = GuidValueAttribute.ValueFromDS(serInfo.GetValue("RoleId", false));
            this._org__RoleId = GuidValueAttribute.ValueFromDS(serInfo.GetValue("RoleId", true));
            this._fld__ApplicationId = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ApplicationId", false));
            this._org__ApplicationId = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ApplicationId", true));
            this._fld__Application.Unresolve();
            this._fld__RoleName = ((String)(serInfo.GetValue("RoleName", false)));
            this._org__RoleName = ((String)(serInfo.GetValue("RoleName", true)));
            this._fld__LoweredRoleName = ((String)(serInfo.GetValue("LoweredRoleName", false)));
            this._org__LoweredRoleName = ((String)(serInfo.GetValue("LoweredRoleName", true)));
            this._fld__Description = ((String)(serInfo.GetValue("Description", false)));
            this._org__Description = ((String)(serInfo.GetValue("Description", true)));
            this._fld__Users = new Relation__Users(this, "Role_lnk", false);
        }

        // Allow client objects to perform loading after the object has been loaded from the data store.
        void IOdbView.LoadedDSData(GroupLoader loader)
        {
            nn_LoadedDSData(loader);
        }
        protected virtual void nn_LoadedDSData(GroupLoader loader)
        {
            // The Application link is preloaded only when LinkToAttribute.LoadedInGroup reports it
            // for this loader. The users relation is always handed to the loader with this role's
            // key.
            if (LinkToAttribute.LoadedInGroup(loader, null))
                LinkToAttribute.PreloadLink(this.Application);
            this.Users_static.LoadRelation2(loader, new UsersInRole.FK__Role_lnk(((IOdbClass)(this)).GetPrimaryKey()), null);
        }

        void IOdbView.SaveDSData(OdbSerializationSave serInfo)
        {
            // SaveClass runs before the column values are written. Each SetValue receives both the
            // current and the committed value plus the column type.
            OdbClassHelper.SaveClass(this, serInfo);
            nn_SaveDSData(serInfo);
        }
        protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
        {
            serInfo.SetValue("RoleId", this, GuidValueAttribute.ValueToDS(this._fld__RoleId), GuidValueAttribute.ValueToDS(this._org__RoleId), typeof(Guid));
            serInfo.SetValue("ApplicationId", this, GuidValueAttribute.ValueToDS(this._fld__ApplicationId), GuidValueAttribute.ValueToDS(this._org__ApplicationId), typeof(Guid));
            serInfo.SetValue("RoleName", this, this._fld__RoleName, this._org__RoleName, typeof(String));
            serInfo.SetValue("LoweredRoleName", this, this._fld__LoweredRoleName, this._org__LoweredRoleName, typeof(String));
            serInfo.SetValue("Description", this, this._fld__Description, this._org__Description, typeof(String));
        }
        #endregion

        #region Util

        public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
        {
            // Takes the current values as committed before CreateClass, so a later undo restores
            // the values the object was created with.
            this.nn_committed();
            OdbClassHelper.CreateClass(
                this, tran, provider, cache,
                ref this.nn_state, ref this.nn_provider, ref this.nn_cache);
        }

        void IOdbClass.Undelete()
        {
            OdbClassHelper.UndeleteClass(this, ref this.nn_state);
        }

        void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
        {
            OdbClassHelper.AttachProvider(
                this, provider, cache,
                ref this.nn_state, ref this.nn_provider, ref this.nn_cache);
        }

        public virtual void Delete()
        {
            // The users relation's CheckDelete runs before DeleteClass changes the state. Whatever
            // CheckDelete throws stops the delete before the state changes.
            nn_DeleteObject();
            OdbClassHelper.DeleteClass(this, ref this.nn_state);
        }
        protected virtual void nn_DeleteObject()
        {
            this.Users.CheckDelete(new UsersInRole.FK__Role_lnk(((IOdbClass)(this)).GetPrimaryKey()), "Role_lnk");
        }

        void IOdbClass.BeginCommit()
        {
            // Do actual validation code on the object data.
            OdbClassHelper.VerifyClass(this);
            // Runs OdbClassHelper.VerifyClass first, then this class's own field checks.
            nn_verifyData();
        }

        protected virtual void nn_verifyData()
        {
            // Checks stop at the first violation, in the order RoleName, LoweredRoleName,
            // Description. For example, a 251-character RoleName throws
            // LengthException("RoleName", 250) before LoweredRoleName is examined.
            if (this.RoleName == null)
                throw new MandatoryException("RoleName");
            else if (this.RoleName.Length > 250)
                throw new LengthException("RoleName", 250);

            if (this.LoweredRoleName == null)
                throw new MandatoryException("LoweredRoleName");
            else if (this.LoweredRoleName.Length > 250)
                throw new LengthException("LoweredRoleName", 250);

            if (this.Description != null && this.Description.Length > 256)
                throw new LengthException("Description", 256);
        }

        void IOdbClass.Join(Transaction tran)
        {
            OdbClassHelper.JoinTransaction(
                this, tran, ref this.nn_transaction, ref this.nn_state);
        }

        void IOdbClass.Leave(Transaction tran, bool undo)
        {
            // LeaveTransaction updates the transaction and state first. Only then are the field
            // values rolled back or accepted.
            OdbClassHelper.LeaveTransaction(this, tran, undo,
                ref this.nn_transaction, ref this.nn_state);
            if (undo)
                nn_undo();
            else
                nn_committed();
        }
        protected virtual void nn_undo()
        {
            // Restores every column. Application is unresolved because ApplicationId may have
            // reverted. The Users relation is not touched here.
            this._fld__RoleId = this._org__RoleId;
            this._fld__ApplicationId = this._org__ApplicationId;
            this._fld__Application.Unresolve();
            this._fld__RoleName = this._org__RoleName;
            this._fld__LoweredRoleName = this._org__LoweredRoleName;
            this._fld__Description = this._org__Description;
        }

        protected virtual void nn_committed()
        {
            // The Application link and the Users relation have no committed copy, so only the five
            // column values are recorded.
            this._org__RoleId = this._fld__RoleId;
            this._org__ApplicationId = this._fld__ApplicationId;
            this._org__RoleName = this._fld__RoleName;
            this._org__LoweredRoleName = this._fld__LoweredRoleName;
            this._org__Description = this._fld__Description;
        }

        ObKey IOdbClass.GetForeignKey(int index)
        {
            return this.nn_GetForeignKey(index);
        }
        ObKey IOdbClass.GetForeignKey(Type keyType)
        {
            return this.nn_GetForeignKey(keyType);
        }
        protected virtual ObKey nn_GetForeignKey(int index)
        {
            // Index 0 is the only foreign key, FK__Application. Any other index returns null. An
            // empty ApplicationId gives a DBNull key.
            if (index == 0)
            {
                if (this._fld__ApplicationId == new Guid())
                    return new FK__Application(((IOdbView)(this)).Provider, DBNull.Value);
                return new FK__Application(((IOdbView)(this)).Provider, this._fld__ApplicationId);
            }
            return null;
        }
        protected virtual ObKey nn_GetForeignKey(Type keyType)
        {
            // Matches the exact type FK__Application and returns null for any other type,
            // mirroring the index-based overload.
            if (keyType == typeof(FK__Application))
            {
                if (this._fld__ApplicationId == new Guid())
                    return new FK__Application(((IOdbView)(this)).Provider, DBNull.Value);
                return new FK__Application(((IOdbView)(this)).Provider, this._fld__ApplicationId);
            }
            return null;
        }
        #endregion

        #region Primary Key

        /// <summary>
        /// Wraps the single RoleId Guid. The DBNull constructor represents a role without a key.
        /// The ObKey constructor takes the first value of the other key and casts it to Guid.
        /// </summary>
        public class PrimaryKey : ObKey
        {
            private Guid f__RoleId;

            public PrimaryKey(OdbDataProvider _provider, Guid p__RoleId)
               : base(_provider)
            {
                this.f__RoleId = p__RoleId;
            }

            public PrimaryKey(ObKey key)
               : base(key)
            {
                Object[] fkvals = key.Keys();
                this.f__RoleId = ((Guid)(fkvals[0]));
            }

            public PrimaryKey(OdbDataProvider _provider, DBNull _null)
               : base(_provider, _null)
            {
            }

            protected override bool KeysEqual(ObKey key)
            {
                return this.f__RoleId == ((PrimaryKey)(key)).f__RoleId;
            }
            protected override int KeysHash()
            {
                return this.f__RoleId.GetHashCode();
            }
            public override Object[] Keys()
            {
                return new Object[]{f__RoleId};
            }
        }
        #endregion

        #region Foreign Keys

        /// <summary>
        /// Same shape as PrimaryKey but holds ApplicationId. nn_GetForeignKey uses the DBNull form
        /// when ApplicationId is empty.
        /// </summary>
        public class FK__Application : ObKey
        {
            private Guid f__ApplicationId;

            public FK__Application(OdbDataProvider _provider, Guid p__ApplicationId)
               : base(_provider)
            {
                this.f__ApplicationId = p__ApplicationId;
            }

            public FK__Application(ObKey key)
               : base(key)
            {
                Object[] fkvals = key.Keys();
                this.f__ApplicationId = ((Guid)(fkvals[0]));
            }

            public FK__Application(OdbDataProvider _provider, DBNull _null)
               : base(_provider, _null)
            {
            }

            protected override bool KeysEqual(ObKey key)
            {
                return this.f__ApplicationId == ((FK__Application)(key)).f__ApplicationId;
            }
            protected override int KeysHash()
            {
                return this.f__ApplicationId.GetHashCode();
            }
            public override Object[] Keys()
            {
                return new Object[]{f__ApplicationId};
            }
        }
        #endregion

        #region Relation members

        public class Relation__Users : Relation<UsersInRole>
        {
            public Relation__Users(IOdbClass parent,
                string linkProperty, bool fLoaded)
               : base(parent, linkProperty, fLoaded)
            {
            }

            /// <summary>
            /// Builds a new list on each read with one entry per link in index order, so a user
            /// linked twice appears twice.
            /// </summary>
            public virtual List<User> Members
            {
                get
                {
                    List<User> members = new List<User>();
                    for (int i = 0; i < this.Count; i++)
                    {
                        members.Add(this[i].User_lnk);
                    }
                    return members;
                }
            }

            public virtual void AddMember(User member, Transaction tran)
            {
                UsersInRole rel = new UsersInRole();
                // Assigns the link objects rather than raw ids, and lets tran.Create choose the
                // provider.
                rel.Role_lnk = (Role)base.Parent;
                rel.User_lnk = member;
                tran.Create(rel);
            }

            public virtual void RemoveMember(User member, Transaction tran)
            {
                // The loop does not stop at the first match, so every link whose User_lnk compares
                // equal to member with == is deleted through the transaction.
                for (int i = 0; i < this.Count; i++)
                {
                    if (this[i].User_lnk == member)
                    {
                        tran.Delete(((UsersInRole)(this[i])));
                    }
                }
            }
        }
        #endregion
    }
    #endregion
}
