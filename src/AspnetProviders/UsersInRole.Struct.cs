using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;

namespace Telerik.DataAccess.AspnetProviders 
{
	/// <summary>
	/// UsersInRole.
	/// </summary>
	[DataSource, NObject(TableName="telerik_UsersInRoles")]
	public partial class UsersInRole: IOdbClass, IOdbView, INotifyPropertyChanged
	{
		// The ODB data provider
		private OdbDataProvider nn_provider;

		// The accessed cache
		private ObDataCache nn_cache;

		// The current transaction
		private Transaction nn_transaction;

		// The current state of the class
		private OdbObjectStates nn_state;

		/// <summary>
		/// Each key has a working value and an original value; the original is what undo restores
		/// and what the save compares against.
		/// </summary>
		private Guid _fld__UserId = default(Guid);
		private Guid _org__UserId = default(Guid);
		private Guid _fld__RoleId = default(Guid);
		private Guid _org__RoleId = default(Guid);
		/// <summary>
		/// Cached link targets; they must be unresolved whenever the matching id changes so a stale
		/// object is not returned.
		/// </summary>
		private LinkToValue<User> _fld__User_lnk;
		private LinkToValue<Role> _fld__Role_lnk;

		/// <summary>
        /// Initializing constructor
        /// </summary>
		public UsersInRole()
		{
			OdbClassHelper.ContructClass(this);
		}
		// OdbDataProvider implementation
		OdbDataProvider IOdbView.Provider
		{
			get {
				return nn_provider;
				}
		}

		// ObDataCache implementation
		ObDataCache IOdbView.Cache
		{
			get {
				return nn_cache;
				}
		}

		// OdbClass implementation, returns the current state
		OdbObjectStates IOdbClass.CurrentState
		{
			get {
				return nn_state;
				}
		}

		// OdbClass implementation, returns the current transaction
		Transaction IOdbClass.CurrentTransaction
		{
			get {
				return nn_transaction;
				}
		}

		
		[NControlProperty(NControlPropertyTypes.Control)]
				[GuidValue]
		public virtual Guid UserId
		{
			get {
				return _fld__UserId;
				}
			set {
				// Checked before the assignment so the helper sees the old and new values
				// together.
				OdbClassHelper.CheckCPAssign(this, "UserId", _fld__UserId, value);
				_fld__UserId = value;
				FirePropertyChanged("UserId");
				// Drops the cached User so the next read resolves it from the new id, then
				// refreshes the foreign key.
				_fld__User_lnk.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__User_lnk));
				}
		}
		
				[GuidValue]
				[NControlProperty(NControlPropertyTypes.Control, Ordinal=1)]
		public virtual Guid RoleId
		{
			get {
				return _fld__RoleId;
				}
			set {
				// Same order as UserId: check, assign, notify, drop the cached Role, refresh the
				// foreign key.
				OdbClassHelper.CheckCPAssign(this, "RoleId", _fld__RoleId, value);
				_fld__RoleId = value;
				FirePropertyChanged("RoleId");
				_fld__Role_lnk.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Role_lnk));
				}
		}
		
				[LinkTo(LinkFields="UserId", Constraint=ConstraintModes.OwnDelete, Indexed=true)]
		public virtual User User_lnk
		{
			get {
				// The empty Guid stands for no link, so the getter resolves to null instead of
				// looking up a key.
				if (_fld__UserId == default(Guid)) {_fld__User_lnk.ResolveNull();}
				else {_fld__User_lnk.
					Resolve(new User.PrimaryKey(((IOdbView)this).Provider,
					_fld__UserId), this);}
				return _fld__User_lnk.Value;
				}
			set {
				OdbClassHelper.CheckLinkAssign(this, "User_lnk", _fld__User_lnk, value);
				// Clearing the link writes the empty Guid through the UserId setter, so the same
				// checks and notifications run.
				if (value == null) {UserId = default(Guid); return;}
				object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
				// The first primary key value of the assigned User is taken as its id.
				UserId = (Guid)keys[0];
				}
		}
		
				[LinkTo(LinkFields="RoleId", Constraint=ConstraintModes.OwnDelete, Indexed=true)]
		public virtual Role Role_lnk
		{
			get {
				if (_fld__RoleId == default(Guid)) {_fld__Role_lnk.ResolveNull();}
				else {_fld__Role_lnk.
					Resolve(new Role.PrimaryKey(((IOdbView)this).Provider,
					_fld__RoleId), this);}
				return _fld__Role_lnk.Value;
				}
			set {
				OdbClassHelper.CheckLinkAssign(this, "Role_lnk", _fld__Role_lnk, value);
				if (value == null) {RoleId = default(Guid); return;}
				object[] keys = ((IOdbClass)value).GetPrimaryKey().Keys();
				// Goes through the RoleId setter so the cached link and foreign key are refreshed.
				RoleId = (Guid)keys[0];
				}
		}


		public event PropertyChangedEventHandler PropertyChanged
		{
			// Synchronized so concurrent subscribe and unsubscribe calls do not lose handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {
				propertyChangedHandler += value;
				}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {
				propertyChangedHandler -= value;
				}
		}

		private PropertyChangedEventHandler propertyChangedHandler;

		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(propertyChangedHandler, this, propertyName);
		}
	}

	// GetPrimaryKey, p___member_____, OdbDataProvider, Structure, Atomic
	// GetPrimaryKey, p___member__member, OdbDataProvider, Structure, Atomic
	// !!!!! Primary Key of a relational class !!!!!
	partial class UsersInRole: IOdbClass
    {
		// Retrieve the primary key
		ObKey IOdbClass.GetPrimaryKey()
		{
			// If either half of the composite key is empty, the object has no usable key and a
			// DBNull key is returned.
			if (_fld__UserId == default(Guid) || 
				_fld__RoleId == default(Guid))
				return new PrimaryKey(nn_provider, DBNull.Value);
			// Key order is UserId then RoleId; Keys and the ObKey constructor rely on the same
			// order.
			return new PrimaryKey(nn_provider, 
				_fld__UserId, 
				_fld__RoleId);
		}


		// The primary key definition
		public class PrimaryKey: ObKey
		{
			private Guid f__UserId;
			private Guid f__RoleId;

			public PrimaryKey(OdbDataProvider _provider,
				Guid p__UserId,
				Guid p__RoleId): base(_provider)
			{
				f__UserId = p__UserId;
				f__RoleId = p__RoleId;
			}

			public PrimaryKey(ObKey key): base(key)
			{
				object[] keys = key.Keys();
				// Expects a key whose Keys array holds two Guids in UserId, RoleId order; other
				// shapes fail the cast.
				f__UserId = (Guid)keys[0];
				f__RoleId = (Guid)keys[1];
			}

			// Construct a key from a DBNull
			public PrimaryKey(OdbDataProvider _provider, DBNull _null): base(_provider, _null)
			{
			}

			// Compare two primary key instances
			protected override bool KeysEqual(ObKey key)
			{
				// Two keys are equal only when both ids match, so a user can appear in a role
				// once.
				return (f__UserId == ((PrimaryKey)key).f__UserId && 
					f__RoleId == ((PrimaryKey)key).f__RoleId);
			}

			// Calculate a has code for this primary key
			protected override int KeysHash()
			{
				// Combines both hashes so keys differing in either id tend to hash differently.
				return AddHash(f__UserId.GetHashCode(), 
					f__RoleId.GetHashCode());
			}
			
			
			// Retrieve the keys of this instance
			public override object[] Keys()
			{
				return new object[] {f__UserId,
									    f__RoleId
									    };
			}
		}
	}


	// GetForeignKey, p___member_____, OdbDataProvider, Structure, Link
	// GetForeignKey, p___member__member, OdbDataProvider, Structure, Link
	partial class UsersInRole: IOdbClass
    {
		// Retrieve a foreign key by index
		ObKey IOdbClass.GetForeignKey(int index)
		{
			return nn_GetForeignKey(index);
		}

		// Retrieve a foreign key by type
		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return nn_GetForeignKey(keyType);
		}

		// Retrieve a foreign key by index
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			// Index 0 is the User foreign key and index 1 the Role foreign key; any other index
			// gives null.
			if (index == 0)
				{
				// An empty UserId is reported as a DBNull key, matching how the link getter treats
				// it as no link.
				if (_fld__UserId == default(Guid)) {return new FK__User_lnk(((IOdbView)this).Provider, DBNull.Value);}
				else {return new FK__User_lnk(((IOdbView)this).Provider, 
							_fld__UserId);}
				}
			if (index == 1)
				{
				if (_fld__RoleId == default(Guid)) {return new FK__Role_lnk(((IOdbView)this).Provider, DBNull.Value);}
				else {return new FK__Role_lnk(((IOdbView)this).Provider, 
							_fld__RoleId);}
				}
			return null;
		}

		// Retrieve a foreign key by type
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			// Looks up by key type with the same null rule as the index overload; unknown types
			// give null.
			if (keyType == typeof(FK__User_lnk))
				{
				if (_fld__UserId == default(Guid)) {return new FK__User_lnk(((IOdbView)this).Provider, DBNull.Value);}
				else {return new FK__User_lnk(((IOdbView)this).Provider, 
							_fld__UserId);}
				}
			if (keyType == typeof(FK__Role_lnk))
				{
				if (_fld__RoleId == default(Guid)) {return new FK__Role_lnk(((IOdbView)this).Provider, DBNull.Value);}
				else {return new FK__Role_lnk(((IOdbView)this).Provider, 
							_fld__RoleId);}
				}
			return null;
		}

		// The User link
		public class FK__User_lnk: ObKey
		{
			private Guid f__UserId;

			public FK__User_lnk(OdbDataProvider _provider,
				Guid p__UserId): base(_provider)
			{
				f__UserId = p__UserId;
			}

			public FK__User_lnk(ObKey key): base(key)
			{
				object[] keys = key.Keys();
				// Reads only the first key value as the user id.
				f__UserId = (Guid)keys[0];
			}

			// Construct a key from a DBNull
			public FK__User_lnk(OdbDataProvider _provider, DBNull _null): base(_provider, _null)
			{
			}

			// Compare two key instances
			protected override bool KeysEqual(ObKey key)
			{
				return (f__UserId == ((FK__User_lnk)key).f__UserId);
			}

			// Calculate a has code for this key
			protected override int KeysHash()
			{
				return f__UserId.GetHashCode();
			}
			
			// Retrieve the keys of this instance
			public override object[] Keys()
			{
				return new object[] {f__UserId};
			}
		}

		// The Role link
		public class FK__Role_lnk: ObKey
		{
			private Guid f__RoleId;

			public FK__Role_lnk(OdbDataProvider _provider,
				Guid p__RoleId): base(_provider)
			{
				f__RoleId = p__RoleId;
			}

			public FK__Role_lnk(ObKey key): base(key)
			{
				object[] keys = key.Keys();
				// Reads only the first key value as the role id.
				f__RoleId = (Guid)keys[0];
			}

			// Construct a key from a DBNull
			public FK__Role_lnk(OdbDataProvider _provider, DBNull _null): base(_provider, _null)
			{
			}

			// Compare two key instances
			protected override bool KeysEqual(ObKey key)
			{
				return (f__RoleId == ((FK__Role_lnk)key).f__RoleId);
			}

			// Calculate a has code for this key
			protected override int KeysHash()
			{
				return f__RoleId.GetHashCode();
			}
			
			// Retrieve the keys of this instance
			public override object[] Keys()
			{
				return new object[] {f__RoleId};
			}
		}
	}

	// LoadDSData, p___member_____, OdbDataProvider, Structure, Atomic
	// LoadDSData, p___member__member, OdbDataProvider, Structure, Atomic
	partial class UsersInRole: IOdbView
    {
		// Reinitialize this object from the object store
		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			// The helper calls bracket the field load so state, transaction, provider and cache
			// are set by EndLoadClass after the fields are read.
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo,
				ref nn_state, ref nn_transaction,
				ref nn_provider, ref nn_cache);
		}

		// Load the members of this class
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			// The false and true arguments read the current and original stored values
			// respectively.
			_fld__UserId = (Guid)GuidValueAttribute.ValueFromDS(serInfo.GetValue("UserId", false));
			_org__UserId = (Guid)GuidValueAttribute.ValueFromDS(serInfo.GetValue("UserId", true));
			_fld__RoleId = (Guid)GuidValueAttribute.ValueFromDS(serInfo.GetValue("RoleId", false));
			_org__RoleId = (Guid)GuidValueAttribute.ValueFromDS(serInfo.GetValue("RoleId", true));
			// Links are unresolved after reload because the ids may have changed.
			_fld__User_lnk.Unresolve();
			_fld__Role_lnk.Unresolve();
		}
	}

	// LoadedDSData, p___member_____, OdbDataProvider, Structure, Atomic
	// LoadedDSData, p___member__member, OdbDataProvider, Structure, Atomic
	partial class UsersInRole: IOdbView
    {
		// Load the links and collectuions
		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}

		// Load the links and collectuions
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			// Preloads each link only when the group loader asks for it; reading User_lnk here
			// resolves it.
			if (LinkToAttribute.LoadedInGroup(loader, null))
				LinkToAttribute.PreloadLink(User_lnk);
			if (LinkToAttribute.LoadedInGroup(loader, null))
				LinkToAttribute.PreloadLink(Role_lnk);
		}
	}

	// SaveDSData, p___member_____, OdbDataProvider, Structure, Atomic
	// SaveDSData, p___member__member, OdbDataProvider, Structure, Atomic
	partial class UsersInRole: IOdbView
    {
		// Save the state of this class to the object store
		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			// The helper runs before the fields are written so class-level save data comes first.
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}

		// Save the members of this class
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			// Both current and original ids are passed so the store can locate the row by its old
			// key.
			serInfo.SetValue("UserId", this, GuidValueAttribute.ValueToDS(_fld__UserId),
				GuidValueAttribute.ValueToDS(_org__UserId), typeof(Guid));
			serInfo.SetValue("RoleId", this, GuidValueAttribute.ValueToDS(_fld__RoleId),
				GuidValueAttribute.ValueToDS(_org__RoleId), typeof(Guid));
		}
	}

	// Create, p___member_____, OdbDataProvider, Structure, Atomic
	// Create, p___member__member, OdbDataProvider, Structure, Atomic
	partial class UsersInRole: IOdbClass
    {
		// Create this instance and initialize the current transaction
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			// Copies the current ids into the originals before creation, so a later undo returns
			// to the created values.
			nn_committed();
			OdbClassHelper.CreateClass(this, tran, provider, cache,
				ref nn_state, ref nn_provider, ref nn_cache);
		}
	}

	// Attach, p___member_____, OdbDataProvider, Structure, Atomic
	// Attach, p___member__member, OdbDataProvider, Structure, Atomic
	partial class UsersInRole: IOdbClass
    {
		// Undelete the current object
		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this, ref nn_state);
		}

		// Attach the object to the object store
		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			// Attach to the provider, set the state to attached
			OdbClassHelper.AttachProvider(this, provider, cache, 
				ref nn_state, ref nn_provider, ref nn_cache);
		}
	}

	// Delete
	partial class UsersInRole: IOdbClass
    {
		// Delete the object from the object store
		public virtual void Delete()
		{
			// The overridable runs before the state becomes deleted, so subclasses can still act
			// on the live object.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		// An overridable to handle delete
		// Add for exapmle pre-delete actions for managed collections here
		protected virtual void nn_DeleteObject()
		{
		}
	}

	// Commit, p___member_____, OdbDataProvider, Structure, Atomic
	// Commit, p___member__member, OdbDataProvider, Structure, Atomic
	partial class UsersInRole: IOdbClass
    {
		// Verify the data of this class during commit
		void IOdbClass.BeginCommit()
		{
			// Helper checks run first, then the overridable for class-specific checks.
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}

		// Verify the data of this class during BeginCommit
		protected virtual void nn_verifyData()
		{
		}
	}

	// Undo, p___member_____, OdbDataProvider, Structure, Atomic
	// Undo, p___member__member, OdbDataProvider, Structure, Atomic
	partial class UsersInRole: IOdbClass
    {
		// Join a transaction, save the current state
		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction,
				ref nn_state);
		}

		// Leave a transaction, abort yes/no
		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction(this, tran, undo,
				ref nn_transaction, ref nn_state);
			// Rollback restores the ids from the originals; commit makes the current ids the new
			// originals.
			if (undo) nn_undo(); else nn_committed();
		}

		// An overridable to handle undo
		protected virtual void nn_undo()
		{
			_fld__UserId = _org__UserId;
			_fld__RoleId = _org__RoleId;
			// Cached links are dropped since the restored ids may point to other objects.
			_fld__User_lnk.Unresolve();
			_fld__Role_lnk.Unresolve();
		}

		// An overridable to handle committed
		protected virtual void nn_committed()
		{
			_org__UserId = _fld__UserId;
			_org__RoleId = _fld__RoleId;
		}
	}
}
