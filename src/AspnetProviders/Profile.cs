namespace Telerik.DataAccess.AspnetProviders
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using Nolics.ORMapper.Base;

	/// <summary>
	/// This class represents a persistent/db capable object.
	/// </summary>
	[NObject(TableName="telerik_Profile")]
	[DataSource()]
	public class Profile : IOdbEventDelete, IOdbEventVerify, IOdbClass, IOdbView, INotifyPropertyChanged
	{
		/// <summary>
		/// Internal Nolics.ORMapper.Base's current object state.
		/// </summary>
		OdbObjectStates nn_state;

		/// <summary>
		/// Internal Nolics.ORMapper.Base's current data provider.
		/// </summary>
		OdbDataProvider nn_provider;

		/// <summary>
		/// Internal Nolics.ORMapper.Base's current data cache.
		/// </summary>
		ObDataCache nn_cache;

		/// <summary>
		/// Internal Nolics.ORMapper.Base's current data transaction.
		/// </summary>
		Transaction nn_transaction;

		private System.Guid _fld__UserId;
		private System.Guid _org__UserId;
		private string _fld__PropertyNames;
		private string _org__PropertyNames;
		private string _fld__PropertyValuesString;
		private string _org__PropertyValuesString;
		private byte[] _fld__PropertyValuesBinary;
		private byte[] _org__PropertyValuesBinary;
		private System.DateTime _fld__LastUpdatedDate;
		private System.DateTime _org__LastUpdatedDate;
		private LinkToValue<User> _fld__User_lnk;
		private Relation__MetaData _fld__MetaData;

		#region load/save data sources support

		OdbDataProvider IOdbView.Provider { get { return nn_provider; } }

		ObDataCache IOdbView.Cache { get { return nn_cache; } }

		OdbObjectStates IOdbClass.CurrentState { get { return nn_state; } }

		Transaction IOdbClass.CurrentTransaction { get { return nn_transaction; } }


		ObKey IOdbClass.GetPrimaryKey()
		{
			if (this._fld__UserId == Guid.Empty)
				return new PrimaryKey(nn_provider, DBNull.Value);
			return new PrimaryKey(nn_provider, this._fld__UserId);
		}

		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			// Begin must run before the fields are read and End after, since End settles the
			// state, transaction, provider and cache through the ref arguments.
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}
		/// <summary>Loads data from ODB (data sources).</summary>
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			// Each field is read twice: the current value (false) and the original value (true),
			// so that undo and change tracking have a baseline after a load.
			this._fld__UserId = (System.Guid) GuidValueAttribute.ValueFromDS(serInfo.GetValue("UserId", false));
			this._org__UserId = (System.Guid) GuidValueAttribute.ValueFromDS(serInfo.GetValue("UserId", true));
			this._fld__PropertyNames = (System.String) serInfo.GetValue("PropertyNames", false);
			this._org__PropertyNames = (System.String) serInfo.GetValue("PropertyNames", true);
			this._fld__PropertyValuesString = (System.String) serInfo.GetValue("PropertyValuesString", false);
			this._org__PropertyValuesString = (System.String) serInfo.GetValue("PropertyValuesString", true);
			this._fld__PropertyValuesBinary = (System.Byte[]) serInfo.GetValue("PropertyValuesBinary", false);
			this._org__PropertyValuesBinary = (System.Byte[]) serInfo.GetValue("PropertyValuesBinary", true);
			this._fld__LastUpdatedDate = (System.DateTime) DateValueAttribute.ValueFromDS(serInfo.GetValue("LastUpdatedDate", false));
			this._org__LastUpdatedDate = (System.DateTime) DateValueAttribute.ValueFromDS(serInfo.GetValue("LastUpdatedDate", true));
			
			// The cached user link is dropped so the next User_lnk read resolves against the
			// freshly loaded UserId.
			this._fld__User_lnk.Unresolve();
			// A fresh, not-yet-loaded relation replaces any metadata collection left over from an
			// earlier load of this instance.
			this._fld__MetaData = new Relation__MetaData(this, "Parent", false);
		}

		void IOdbView.LoadedDSData(GroupLoader loader) { nn_LoadedDSData(loader); }
		/// <summary>Can be used in derived classes to provide some post-load extra loading.</summary>
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			// The user link is preloaded only when the group loader reports it as part of the
			// group, so a plain load does not fetch users.
			if (LinkToAttribute.LoadedInGroup(loader, null))
				LinkToAttribute.PreloadLink(this.User_lnk);
			// Metadata rows are matched to this profile through their Parent key, which is this
			// profile's primary key.
			this.MetaData_static.LoadRelation2(loader, new UserMetaInfo.FK__Parent(((IOdbClass)this).GetPrimaryKey()), null);
		}
		
		void IOdbView.SaveDSData(OdbSerializationSave serInfo) 
		{ 
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo); 
		}
		/// <summary>
		/// Saves data to ODB (data sources).
		/// (xcept for readonly and auto increments properties).</summary>
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			// Both current and original values are passed so the mapper can compare them and tell
			// what changed.
			serInfo.SetValue("UserId", this, GuidValueAttribute.ValueToDS(this._fld__UserId), GuidValueAttribute.ValueToDS(this._org__UserId), typeof(System.Guid));
			serInfo.SetValue("PropertyNames", this, this._fld__PropertyNames, this._org__PropertyNames, typeof(System.String));
			serInfo.SetValue("PropertyValuesString", this, this._fld__PropertyValuesString, this._org__PropertyValuesString, typeof(System.String));
			serInfo.SetValue("PropertyValuesBinary", this, this._fld__PropertyValuesBinary, this._org__PropertyValuesBinary, typeof(System.Byte[]));
			serInfo.SetValue("LastUpdatedDate", this, DateValueAttribute.ValueToDS(this._fld__LastUpdatedDate), DateValueAttribute.ValueToDS(this._org__LastUpdatedDate), typeof(System.DateTime));
		}


		/// <summary>Set internal state to 'Created' state.
		/// Used by ORMapper Framework.</summary>
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache) 
		{
			// Copying current values into the originals first means a later undo returns to the
			// values held at creation, not to an earlier load.
			nn_committed();
			OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		void IOdbClass.Undelete() { OdbClassHelper.UndeleteClass(this, ref nn_state); }


		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache) { OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache); }
		
		/// <summary>Set internal state to 'Deleted'.
		/// It doesn't delete the object immediately. ORMapper Framework is queuing the operation and it
		/// is really deleted when the transaction is commited.</summary>
		public virtual void Delete()
		{
			// The metadata check runs before the state becomes Deleted, while the relation still
			// belongs to a live object.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state);
		}

		/// <summary>
		/// Custom method in derived classes can be used to perform specific additional operations before deleting the object.
		/// </summary>
		protected virtual void nn_DeleteObject()
		{
			this.MetaData.CheckDelete(new UserMetaInfo.FK__Parent(((IOdbClass)this).GetPrimaryKey()), "Parent");
		}

		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}
		/// <summary>ORMapper Framework invokes this method to verify object before commiting all objects.</summary>
		protected virtual void nn_verifyData()
		{
			// Both null checks have empty bodies, so null names and values pass verification
			// unchanged.
			if (this.PropertyNames == null)
			{
			}
			if (this.PropertyValuesString == null)
			{
			}
		}

		#endregion // load/save data sources support

		#region delete/verify events

		/// <summary>Deletes the metadata entries of this profile within the current transaction.</summary>
		public void DeleteObject()
		{
			// The entries are deleted in the profile's own transaction, so they commit or roll
			// back together with it.
			Transaction tran = ((IOdbClass)this).CurrentTransaction;
			if (this.MetaData.Count > 0)
			{
				// The relation is copied to a list first so that queuing deletes cannot change the
				// collection while it is being enumerated.
				List<UserMetaInfo> items = new List<UserMetaInfo>(this.MetaData_static);
				foreach (UserMetaInfo item in items)
				{
					tran.Delete((IOdbClass)item);
				}
			}
		}

		/// <summary>Resets a last updated date that the database cannot store.</summary>
		public void VerifyObject()
		{
			// The year 1753 is the lowest year SQL Server datetime accepts. A date such as 1 Jan
			// 1600 becomes DateTime.MinValue, while MinValue itself is left alone so the check
			// does not run again.
			if (this.LastUpdatedDate.Year < 1753 && this.LastUpdatedDate > DateTime.MinValue)
			{
				this.LastUpdatedDate = DateTime.MinValue;
			}
		}

		#endregion // delete/verify events

		#region transaction support
		void IOdbClass.Join(Transaction tran) { OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state); }
		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			// The framework state is settled before the field values are rolled back or accepted.
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			if (undo) 
				nn_undo(); 
			else 
				nn_committed();
		}

		/// <summary>Internal Nolics.ORMapper.Base's transaction processing method.</summary>
		protected virtual void nn_undo()
		{
			// Undo restores every field from its original copy and drops the resolved user,
			// because the UserId it was resolved from may have changed.
			this._fld__UserId = this._org__UserId;
			this._fld__PropertyNames = this._org__PropertyNames;
			this._fld__PropertyValuesString = this._org__PropertyValuesString;
			this._fld__PropertyValuesBinary = this._org__PropertyValuesBinary;
			this._fld__LastUpdatedDate = this._org__LastUpdatedDate;
			this._fld__User_lnk.Unresolve();
		}

		/// <summary>Internal Nolics.ORMapper.Base's transaction processing method.</summary>
		protected virtual void nn_committed()
		{
			this._org__UserId = this._fld__UserId;
			this._org__PropertyNames = this._fld__PropertyNames;
			this._org__PropertyValuesString = this._fld__PropertyValuesString;
			this._org__PropertyValuesBinary = this._fld__PropertyValuesBinary;
			this._org__LastUpdatedDate = this._fld__LastUpdatedDate;
		}

		#endregion // transaction support

		#region foreign key support
		ObKey IOdbClass.GetForeignKey(int index) { return nn_GetForeignKey(index); }
		ObKey IOdbClass.GetForeignKey(Type keyType) { return nn_GetForeignKey(keyType); }

		/// <summary>Return ObKey object for foreign key with the specified index.</summary>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			// Profile has one foreign key, at index 0. Any other index returns null.
			if (index == 0)
			{
				// An empty UserId gives a database-null foreign key, the same way GetPrimaryKey
				// does.
				if (this._fld__UserId == Guid.Empty)
					return new FK__User_lnk(((IOdbView)this).Provider, DBNull.Value);
				return new FK__User_lnk(((IOdbView)this).Provider, this._fld__UserId);
			}
			return null;
		}

		/// <summary>Return ObKey object for foreign key of the specified ObKey type.</summary>
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			if (keyType == typeof(FK__User_lnk))
			{
				if (this._fld__UserId == Guid.Empty)
					return new FK__User_lnk(((IOdbView)this).Provider, DBNull.Value);
				return new FK__User_lnk(((IOdbView)this).Provider, this._fld__UserId);
			}
			return null;
		}
		#endregion // foreign key support
		/// <summary>Constructs new object.</summary>
		public Profile(global::System.Guid userId)
		{
			OdbClassHelper.ContructClass(this);
			// This goes through the property setter, so the assignment is checked and change
			// notification plus the foreign key update both run.
			this.UserId = userId;
		}
		/// <summary>Default constructor.</summary>
		public Profile()
		{
			OdbClassHelper.ContructClass(this);
		}
		/// <summary>Public property to hold value for field 'UserId'.</summary>
		[NControlProperty(NControlPropertyTypes.PrimaryKey)]
		[GuidValue()]
		public virtual global::System.Guid UserId
		{
			get 
			{ 
				return this._fld__UserId; 
			}
			set 
			{ 
				// UserId is the primary key, so this assignment uses the primary-key check rather
				// than the ordinary CheckAssign.
				OdbClassHelper.CheckCPAssign(this, "UserId", _fld__UserId, value);
				this._fld__UserId = value;
				FirePropertyChanged("UserId");

				// The link must be unresolved and the foreign key rebuilt, otherwise User_lnk
				// would keep pointing at the previous user.
				this._fld__User_lnk.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__User_lnk));
			}
		}

		/// <summary>Public property to hold value for field 'PropertyNames'.</summary>
		[StringValue()]
		public virtual global::System.String PropertyNames
		{
			get 
			{ 
				return this._fld__PropertyNames; 
			}
			set 
			{ 
				OdbClassHelper.CheckAssign(this, "PropertyNames", _fld__PropertyNames, value);
				this._fld__PropertyNames = value;
				FirePropertyChanged("PropertyNames");
			}
		}

		/// <summary>Public property to hold value for field 'PropertyValuesString'.</summary>
		[StringValue()]
		public virtual global::System.String PropertyValuesString
		{
			get 
			{ 
				return this._fld__PropertyValuesString; 
			}
			set 
			{ 
				OdbClassHelper.CheckAssign(this, "PropertyValuesString", _fld__PropertyValuesString, value);
				this._fld__PropertyValuesString = value;
				FirePropertyChanged("PropertyValuesString");
			}
		}

		/// <summary>Public property to hold value for field 'PropertyValuesBinary'.</summary>
		[BinaryValue()]
		public virtual global::System.Byte[] PropertyValuesBinary
		{
			get 
			{ 
				return this._fld__PropertyValuesBinary; 
			}
			set 
			{ 
				OdbClassHelper.CheckAssign(this, "PropertyValuesBinary", _fld__PropertyValuesBinary, value);
				this._fld__PropertyValuesBinary = value;
				FirePropertyChanged("PropertyValuesBinary");
			}
		}

		/// <summary>Public property to hold value for field 'LastUpdatedDate'.</summary>
		[DateValue()]
		public virtual global::System.DateTime LastUpdatedDate
		{
			get 
			{ 
				return this._fld__LastUpdatedDate; 
			}
			set 
			{ 
				OdbClassHelper.CheckAssign(this, "LastUpdatedDate", _fld__LastUpdatedDate, value);
				this._fld__LastUpdatedDate = value;
				FirePropertyChanged("LastUpdatedDate");
			}
		}

		/// <summary>Property 'User_lnk' to hold associated ObKey object.</summary>
		[LinkTo(LinkFields="UserId", NonLazy=true, Constraint=ConstraintModes.None, Indexed=false)]
		public virtual User User_lnk
		{
			get
			{ 
				// The link is resolved again on every read from the current UserId. An empty
				// UserId resolves to null without looking anything up.
				if (this._fld__UserId != Guid.Empty)
				{
					this._fld__User_lnk.Resolve(new User.PrimaryKey(((IOdbView)this).Provider, this._fld__UserId), this);
				}
				else
				{
					this._fld__User_lnk.ResolveNull();
				}
				return this._fld__User_lnk.Value;
			}
			set 
			{ 
				OdbClassHelper.CheckLinkAssign(this, "User_lnk", _fld__User_lnk, value);
				// Assigning null clears UserId to Guid.Empty. Otherwise the first key value of the
				// assigned user is taken as UserId, which assumes User has a single Guid key.
				if (value == null)
				{
					this.UserId = System.Guid.Empty;
				}
				else
				{
					Nolics.ORMapper.Base.ObKey key = ((Nolics.ORMapper.Base.IOdbClass)value).GetPrimaryKey();
					object[] keys = key.Keys();
					this.UserId = (global::System.Guid)keys[0];
				}
			}
		}

		/// <summary>Public property to hold relation data for relation 'MetaData'.
		/// Relation MetaData.Relation__MetaData</summary>
		[RelationTo(ChildLinkProperty="Parent", Transient = true)]
		public virtual Relation__MetaData MetaData
		{
			get
			{
				// The relation is created lazily here as well, since a profile that was
				// constructed rather than loaded has none yet.
				if (this._fld__MetaData == null)
					this._fld__MetaData = new Relation__MetaData(this, "Parent", false);
				// Unlike MetaData_static, this getter refreshes the relation against the current
				// primary key on every access.
				this._fld__MetaData.DoAutoRefresh(new UserMetaInfo.FK__Parent(((IOdbClass)this).GetPrimaryKey()));
				return this._fld__MetaData;
			}
		}

		/// <summary>Read-only version of property MetaData in C# static methods. 
		/// It won't query MetaData in the getter.
		/// Relation MetaData.Relation__MetaData</summary>
		public virtual Relation__MetaData MetaData_static
		{
			get
			{
				if (this._fld__MetaData == null)
					this._fld__MetaData = new Relation__MetaData(this, "Parent", false);
				return this._fld__MetaData;
			}
		}

		#region property changed notification event

		/// <summary>
		/// Add and remove are Synchronized, so they lock on this instance while the handler field
		/// is changed.
		/// </summary>
		private PropertyChangedEventHandler propertyChangedHandler;
		
		/// <summary>Notifies any subscriber(s) about property changes.</summary>
		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(propertyChangedHandler, this, propertyName);
		}

		/// <summary>Property change notification event (event based design pattern).</summary>
		public event PropertyChangedEventHandler PropertyChanged
		{
			// with locking for thread-safe event handling
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]			
			add { propertyChangedHandler += value; }
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]			
			remove { propertyChangedHandler -= value; }
		}

		#endregion // property changed notification event

		#region type safe primary key class

		/// <summary>ObKey subclass for 'Profile' primary key.</summary>
		public class PrimaryKey : ObKey
		{
			private System.Guid f__UserId;

			/// <summary>Public constructor of primary key for class Profile.</summary>
			public PrimaryKey(OdbDataProvider _provider, global::System.Guid p__UserId) : base(_provider) { this.f__UserId = p__UserId; }

			/// <summary>Constructor helper for primary key of class Profile.</summary>
			public PrimaryKey(ObKey key) : base(key) { object[] keys = key.Keys(); this.f__UserId = (global::System.Guid)keys[0]; }

			/// <summary>Constructor helper for primary key of class Profile.</summary>
			public PrimaryKey(OdbDataProvider _provider, DBNull _null) : base(_provider, _null) { }

			/// <summary>Compate two primary keys.</summary>
			protected override bool KeysEqual(ObKey key)
			{
				// The cast assumes the framework only compares keys of the same type.
				return this.f__UserId == ((PrimaryKey)key).f__UserId;
			}

			/// <summary>Calc hash code of two primary keys. Used by hastables.</summary>
			protected override int KeysHash()
			{
				return this.f__UserId.GetHashCode();
			}

			/// <summary>Return primary key values stored in ObKey.</summary>
			public override object[] Keys()
			{
				return new object[] { this.f__UserId };
			}
		}
		#endregion // primary key

		#region type safe foreign key class

		/// <summary>ObKey subclass for 'User_lnk' foreign key.</summary>
		public class FK__User_lnk: ObKey
		{
			private System.Guid f__UserId;

			/// <summary>Public constructor of foreign key class User_lnk.</summary>
			public FK__User_lnk(OdbDataProvider _provider, global::System.Guid p__UserId) : base(_provider) { this.f__UserId = p__UserId; }

			/// <summary>Constructor helper for foreign key class User_lnk.</summary>
			public FK__User_lnk(ObKey key) : base(key) { object[] keys = key.Keys(); this.f__UserId = (global::System.Guid)keys[0]; }

			/// <summary>Constructor helper for foreign key class User_lnk.</summary>
			public FK__User_lnk(OdbDataProvider _provider, DBNull _null) : base(_provider, _null) { }

			/// <summary>Compate two foreign keys.</summary>
			protected override bool KeysEqual(ObKey key)
			{
				return this.f__UserId == ((FK__User_lnk)key).f__UserId;
			}

			/// <summary>Calc hash code of two foreign keys. Used by hastables.</summary>
			protected override int KeysHash()
			{
				return this.f__UserId.GetHashCode();
			}
			
			/// <summary>Return foreign key values stored in ObKey.</summary>
			public override object[] Keys()
			{
				return new object[] { this.f__UserId };
			}
		}
		#endregion // foreign key

		#region relation type classes
		/// <summary>Relation class for "Relation__MetaData"</summary>
		public class Relation__MetaData: Relation<UserMetaInfo>
		{
			/// <summary>Constructor for Relation object.</summary>
			public Relation__MetaData(IOdbClass parent, string linkProperty, bool fLoaded): base(parent, linkProperty, fLoaded) { }
		}
		#endregion // relation collection class
	}
}
