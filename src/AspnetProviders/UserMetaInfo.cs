/*
 * Maps one row of a per-user metadata table, keyed by a user Guid plus a property name, whose
 * value sits in one of several typed columns chosen by ValueType. Each column has a current _fld__
 * value and an _org__ value from the last load or commit. Setters check the assignment through
 * OdbClassHelper, store the value and raise PropertyChanged. Loading fills both copies and saving
 * passes both. Leaving a transaction either restores the current values from the originals or
 * copies the current values into the originals. Parent resolves a Profile from UserId, and the
 * nested key classes build the composite primary key and the single-Guid foreign key behind that
 * link.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Generator;
using Nolics.ORMapper.Collection;
using Telerik.DataAccess.AspnetProviders;



#pragma warning disable 1591

namespace  Telerik.DataAccess.AspnetProviders
{

	[DataSourceAttribute()]
	[NObjectAttribute(TableName = "telerik_UserMetaInfo")]
	public class UserMetaInfo : IOdbEventVerify, IOdbClass, IOdbView, INotifyPropertyChanged
	{
	
	
	
		/************************************************
		* Persistance and caching members
		**/
	
		private OdbDataProvider nn_provider;
		/// <summary>
		/// These four fields are written only through the ref parameters handed to OdbClassHelper
		/// during load, create, attach, delete, undelete, join and leave; the class itself only
		/// reads them back through the explicit interface properties.
		/// </summary>
		private ObDataCache nn_cache;
		private Transaction nn_transaction;
		private OdbObjectStates nn_state;
	    
	    /// <summary>
	    /// ValueType decides which column is read or written, so set ValueType before Value,
	    /// because setting Value never changes ValueType. Example: with ValueType Integer, setting
	    /// Value to 5 writes only Integer, and reading it returns a boxed 5. A ValueType outside
	    /// the five cases reads as null and silently ignores writes. The setter casts directly, so
	    /// a mismatched runtime type, such as a long for Integer, throws InvalidCastException, and
	    /// null for a value-typed column throws NullReferenceException.
	    /// </summary>
	    public object Value
		{
			get
			{
				switch (ValueType)
				{
					case MetaValueTypes.Text:
						return Text;
					case MetaValueTypes.Boolean:
						return BoolValue;
					case MetaValueTypes.DateTime:
						return DateTime;
					case MetaValueTypes.Integer:
						return Integer;
					case MetaValueTypes.FloatingPoint:
						return FloatValue;
				}

				return null;
			}
			set
			{
				switch (ValueType)
				{
					case MetaValueTypes.Text:
						Text= (string) value;
						return;
					case MetaValueTypes.Boolean:
						BoolValue = (bool) value;
						return;
					case MetaValueTypes.DateTime:
						DateTime = (DateTime) value;
						return;
					case MetaValueTypes.Integer:
						Integer = (int) value;
						return;
					case MetaValueTypes.FloatingPoint:
						FloatValue = (double) value;
						return;
				}

			}
		}

		#region IOdbViewProperties Members
	
		/// <summary>
		/// These are explicit implementations, so the context is visible only through IOdbView or
		/// IOdbClass; Parent and the foreign-key methods read the provider this way.
		/// </summary>
		OdbDataProvider IOdbView.Provider
		{
			get
			{
				return this.nn_provider;
			}
		}

		ObDataCache IOdbView.Cache
		{
			get
			{
				return this.nn_cache;
			}
		}

		OdbObjectStates IOdbClass.CurrentState
		{
			get
			{
				return this.nn_state;
			}
		}

		Transaction IOdbClass.CurrentTransaction
		{
			get
			{
				return this.nn_transaction;
			}
		}
		
		#endregion
		
		/********************************************
		* Database fields
		**/
		
		private System.Guid _fld__UserId;
		/// <summary>
		/// nn_undo and nn_committed copy between each _fld__/_org__ pair, and save sends both so
		/// the mapper has the old and new value of every column.
		/// </summary>
		private System.Guid _org__UserId;
		private string _fld__PropertyName;
		private string _org__PropertyName;
		private MetaValueTypes _fld__ValueType;
		private MetaValueTypes _org__ValueType;
		private string _fld__Text;
		private string _org__Text;
		private System.DateTime _fld__DateTime;
		private System.DateTime _org__DateTime;
		private int _fld__Integer;
		private int _org__Integer;
		private double _fld__FloatValue;
		private double _org__FloatValue;
		private bool _fld__BoolValue;
		private bool _org__BoolValue;
		/// <summary>
		/// Holds the resolved Profile; it is unresolved whenever UserId changes, on load and on
		/// undo, so the next Parent read resolves it again.
		/// </summary>
		private LinkToValue<Profile> _fld__Parent;

        #region IOdbEventVerify Members

        /// <summary>
        /// Any DateTime in a year before 1753, other than DateTime.MinValue itself, is replaced
        /// with MinValue through the property setter, so the change is checked and notified.
        /// Example: 0500-01-01 becomes 0001-01-01.
        /// </summary>
        public void VerifyObject()
        {
            if (DateTime.Year < 1753 && DateTime > System.DateTime.MinValue)
                DateTime = System.DateTime.MinValue;
        }

        #endregion

        #region IOdbView Members

		public UserMetaInfo()
		{
		    OdbClassHelper.ContructClass(this);
		}

        [NControlPropertyAttribute(NControlPropertyTypes.PrimaryKey)]
		[GuidValueAttribute()]
		public virtual System.Guid UserId
		{
			get
			{
				return this._fld__UserId;
			}
			set
			{
				// UserId is part of the primary key, so it goes through CheckCPAssign rather than
				// CheckAssign.
				OdbClassHelper.CheckCPAssign(this, "UserId", _fld__UserId, value);
				this._fld__UserId = value;
				FirePropertyChanged("UserId");
				// Parent is derived from UserId, so the cached link is dropped and UpdateFK is
				// told the FK__Parent key may now differ.
				this._fld__Parent.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Parent));
			}
		}
		
		/// <summary>
		/// This is the second primary-key part (Ordinal 1); its 50-character limit is enforced only
		/// at commit, in nn_verifyData, not here.
		/// </summary>
		[NControlPropertyAttribute(NControlPropertyTypes.PrimaryKey, Ordinal = 1)]
		[StringValueAttribute(Length = 50)]
		public virtual string PropertyName
		{
			get
			{
				return this._fld__PropertyName;
			}
			set
			{
				OdbClassHelper.CheckCPAssign(this, "PropertyName", _fld__PropertyName, value);
				this._fld__PropertyName = value;
				FirePropertyChanged("PropertyName");
			}
		}
		
		[EnumValueAttribute()]
		public virtual MetaValueTypes ValueType
		{
			get
			{
				return this._fld__ValueType;
			}
			set
			{
				// Changing ValueType does not convert or clear any value column; Value simply
				// starts reading a different one.
				OdbClassHelper.CheckAssign(this, "ValueType", _fld__ValueType, value);
				this._fld__ValueType = value;
				FirePropertyChanged("ValueType");
			}
		}
		
		[StringValueAttribute()]
		public virtual string Text
		{
			get
			{
				return this._fld__Text;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "Text", _fld__Text, value);
				this._fld__Text = value;
				FirePropertyChanged("Text");
			}
		}
		
		[IndexAttribute("IX_MetaInfo_DateTime")]
		[DateValueAttribute()]
		public virtual System.DateTime DateTime
		{
			get
			{
				return this._fld__DateTime;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "DateTime", _fld__DateTime, value);
				this._fld__DateTime = value;
				FirePropertyChanged("DateTime");
			}
		}
		
		[IntegerValueAttribute()]
		[IndexAttribute("IX_MetaInfo_Integer")]
		public virtual int Integer
		{
			get
			{
				return this._fld__Integer;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "Integer", _fld__Integer, value);
				this._fld__Integer = value;
				FirePropertyChanged("Integer");
			}
		}
		
		[DoubleValueAttribute()]
		[IndexAttribute("IX_MetaInfo_Float")]
		public virtual double FloatValue
		{
			get
			{
				return this._fld__FloatValue;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "FloatValue", _fld__FloatValue, value);
				this._fld__FloatValue = value;
				FirePropertyChanged("FloatValue");
			}
		}
		
		[BooleanValueAttribute()]
		public virtual bool BoolValue
		{
			get
			{
				return this._fld__BoolValue;
			}
			set
			{
				OdbClassHelper.CheckAssign(this, "BoolValue", _fld__BoolValue, value);
				this._fld__BoolValue = value;
				FirePropertyChanged("BoolValue");
			}
		}
		
		[LinkToAttribute(LinkFields = "UserId", NonLazy = true, Constraint = ConstraintModes.None, Indexed = false)]
		public virtual Profile Parent
		{
			get
			{
				// A Guid.Empty UserId means no parent, so the link resolves to null without
				// building a key. Otherwise it resolves by a Profile.PrimaryKey built from the
				// attached provider and UserId.
				if (this._fld__UserId==default(System.Guid))
				{
					_fld__Parent.ResolveNull();
				}
				else
				{
					_fld__Parent.Resolve(new Profile.PrimaryKey(((IOdbView)this).Provider, this._fld__UserId), this);
				}
				return _fld__Parent.Value;
			}
			set
			{
				// Only the key is stored: the first element of the Profile's primary key is cast
				// to Guid and assigned through UserId, which also unresolves the link. Null sets
				// UserId to Guid.Empty.
				OdbClassHelper.CheckLinkAssign(this, "Parent", _fld__Parent, value);
				if (value == null)
				{
					this.UserId=default(System.Guid);
				}
				else
				{
					object[] obs = ((IOdbClass)value).GetPrimaryKey().Keys();
					this.UserId = (System.Guid) obs[0];
				}
			}
		}
		#endregion
		
		#region INotifyPropertyChanged Members
	
		public event PropertyChangedEventHandler PropertyChanged;
	
		/// <summary>
		/// Routes the event delegate through the helper; every setter calls this after storing its
		/// value.
		/// </summary>
		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(this.PropertyChanged, this, propertyName);
		}
	#endregion

		ObKey IOdbClass.GetPrimaryKey()
		{
			// If either key part is unset (Guid.Empty, or a null name; an empty string still
			// counts as set), a DBNull key is returned instead of a partial one. Example: UserId
			// set with PropertyName null yields the DBNull key.
			if (_fld__UserId == default(Guid) || _fld__PropertyName == null)
				return new PrimaryKey(nn_provider, DBNull.Value);
			return new PrimaryKey(nn_provider, _fld__UserId, _fld__PropertyName);
		}
		
		/// <summary>
		/// The order matters: BeginLoadClass, then the column values, then EndLoadClass, which sets
		/// state, transaction, provider and cache and supplies the returned view.
		/// </summary>
		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
		    OdbClassHelper.BeginLoadClass(this, serInfo);
		    nn_LoadDSData(serInfo);
		    return OdbClassHelper.EndLoadClass(this, serInfo, ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}
		
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
		    // Each column is read twice: false gives the current value and true the original.
		    // Typed columns pass through their attribute's ValueFromDS, while strings are cast
		    // directly. The final Unresolve makes Parent follow the loaded UserId.
		    this._fld__UserId = (System.Guid) GuidValueAttribute.ValueFromDS(serInfo.GetValue("UserId", false));
		    this._org__UserId = (System.Guid) GuidValueAttribute.ValueFromDS(serInfo.GetValue("UserId", true));
		    this._fld__PropertyName = (string) serInfo.GetValue("PropertyName", false);
		    this._org__PropertyName = (string) serInfo.GetValue("PropertyName", true);
		    this._fld__ValueType = (MetaValueTypes) EnumValueAttribute.ValueFromDS(serInfo.GetValue("ValueType", false));
		    this._org__ValueType = (MetaValueTypes) EnumValueAttribute.ValueFromDS(serInfo.GetValue("ValueType", true));
		    this._fld__Text = (string) serInfo.GetValue("Text", false);
		    this._org__Text = (string) serInfo.GetValue("Text", true);
		    this._fld__DateTime = (System.DateTime) DateValueAttribute.ValueFromDS(serInfo.GetValue("DateTime", false));
		    this._org__DateTime = (System.DateTime) DateValueAttribute.ValueFromDS(serInfo.GetValue("DateTime", true));
		    this._fld__Integer = (int) IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Integer", false));
		    this._org__Integer = (int) IntegerValueAttribute.ValueFromDS(serInfo.GetValue("Integer", true));
		    this._fld__FloatValue = (double) DoubleValueAttribute.ValueFromDS(serInfo.GetValue("FloatValue", false));
		    this._org__FloatValue = (double) DoubleValueAttribute.ValueFromDS(serInfo.GetValue("FloatValue", true));
		    this._fld__BoolValue = (bool) BooleanValueAttribute.ValueFromDS(serInfo.GetValue("BoolValue", false));
		    this._org__BoolValue = (bool) BooleanValueAttribute.ValueFromDS(serInfo.GetValue("BoolValue", true));
		   _fld__Parent.Unresolve();
		}

		void IOdbView.LoadedDSData(GroupLoader loader)
		{
		    nn_LoadedDSData(loader);
		}
		
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
			// When the loader reports a group load, reading Parent resolves the link, and that
			// Profile is handed to PreloadLink.
			if (LinkToAttribute.LoadedInGroup(loader, null))
				LinkToAttribute.PreloadLink(Parent);
		}
	
		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
		    // The helper saves first, then every column is written.
		    OdbClassHelper.SaveClass(this, serInfo);
		    nn_SaveDSData(serInfo);
		}
		
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
		    // Each call pairs the current and original values with a column type. ValueType is
		    // written as its int value and BoolValue through SaveAsBool.
		    serInfo.SetValue("UserId", this, GuidValueAttribute.ValueToDS(this._fld__UserId), GuidValueAttribute.ValueToDS(this._org__UserId), typeof (System.Guid));
		    serInfo.SetValue("PropertyName", this, this._fld__PropertyName, this._org__PropertyName, typeof (string));
		    serInfo.SetValue("ValueType", this, (int) this._fld__ValueType, (int) this._org__ValueType, typeof (int));
		    serInfo.SetValue("Text", this, this._fld__Text, this._org__Text, typeof (string));
		    serInfo.SetValue("DateTime", this, DateValueAttribute.ValueToDS(this._fld__DateTime), DateValueAttribute.ValueToDS(this._org__DateTime), typeof (System.DateTime));
		    serInfo.SetValue("Integer", this, IntegerValueAttribute.ValueToDS(this._fld__Integer), IntegerValueAttribute.ValueToDS(this._org__Integer), typeof (int));
		    serInfo.SetValue("FloatValue", this, DoubleValueAttribute.ValueToDS(this._fld__FloatValue), DoubleValueAttribute.ValueToDS(this._org__FloatValue), typeof (double));
		    serInfo.SetValue("BoolValue", this, BooleanValueAttribute.SaveAsBool(this._fld__BoolValue), BooleanValueAttribute.SaveAsBool(this._org__BoolValue), typeof (bool));
		}

		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
		    // nn_committed runs first so the originals equal the initial values before CreateClass
		    // sets state, provider and cache.
		    nn_committed();
		    OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}
		
		void IOdbClass.Undelete()
		{
		    OdbClassHelper.UndeleteClass(this, ref nn_state);
		}
	
		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
		    OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}
	
		public virtual void Delete()
		{
		    // The nn_DeleteObject hook runs before the state change; it is empty here and virtual
		    // for subclasses.
		    nn_DeleteObject();
		    OdbClassHelper.DeleteClass(this, ref nn_state);
		}
		
		protected virtual void nn_DeleteObject()
		{
		}
	
		void IOdbClass.BeginCommit()
		{
		    // Runs the helper's checks, then the class-specific length check.
		    OdbClassHelper.VerifyClass(this);
		    nn_verifyData();
		}
		
		protected virtual void nn_verifyData()
		{
		    // A null name passes; a 51-character name throws LengthException("PropertyName", 50).
		    if (this.PropertyName != null && this.PropertyName.Length > 50)
		        throw new LengthException("PropertyName", 50);
		}
	
		void IOdbClass.Join(Transaction tran)
		{
		    OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}
	
		void IOdbClass.Leave(Transaction tran, bool undo)
		{
		    // The helper updates the transaction and state first. Then undo restores the originals
		    // (for example Integer 7 changed to 9 goes back to 7), while commit makes 9 the new
		    // original.
		    OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
		    if (undo)
		        nn_undo();
		  else
		      nn_committed();
		}
		
		protected virtual void nn_undo()
		{
		    // UserId may revert here, so the Parent link is unresolved at the end.
		    this._fld__UserId = this._org__UserId;
		    this._fld__PropertyName = this._org__PropertyName;
		    this._fld__ValueType = this._org__ValueType;
		    this._fld__Text = this._org__Text;
		    this._fld__DateTime = this._org__DateTime;
		    this._fld__Integer = this._org__Integer;
		    this._fld__FloatValue = this._org__FloatValue;
		    this._fld__BoolValue = this._org__BoolValue;
		    _fld__Parent.Unresolve();
		}
		
		protected virtual void nn_committed()
		{
		    // Current values are unchanged, so the link stays resolved.
		    this._org__UserId = this._fld__UserId;
		    this._org__PropertyName = this._fld__PropertyName;
		    this._org__ValueType = this._fld__ValueType;
		    this._org__Text = this._fld__Text;
		    this._org__DateTime = this._fld__DateTime;
		    this._org__Integer = this._fld__Integer;
		    this._org__FloatValue = this._fld__FloatValue;
		    this._org__BoolValue = this._fld__BoolValue;
		}
		
		ObKey IOdbClass.GetForeignKey(int index)
		{
		// Both overloads expose exactly one foreign key, at index 0 or by the FK__Parent type, and
		// return null for anything else.
		return nn_GetForeignKey(index);
		}
		
		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
		    return nn_GetForeignKey(keyType);
		}
	
		protected virtual ObKey nn_GetForeignKey(int index)
		{
		    // A Guid.Empty UserId yields a DBNull foreign key rather than an empty-Guid one.
		    if (index == 0)
		    {
		        if (this._fld__UserId == default(System.Guid))
		            return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
		        else
		            return new FK__Parent(((IOdbView)this).Provider, this._fld__UserId);
		    }
		    return null;
		}

		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			if (keyType == typeof(FK__Parent))
			{
				if (this._fld__UserId == default(System.Guid))
					return new FK__Parent(((IOdbView)this).Provider, DBNull.Value);
				else
					return new FK__Parent(((IOdbView)this).Provider, this._fld__UserId);
			}
			return null;
		}


	   /// <summary>
	   /// A two-part key, UserId then PropertyName. The ObKey copy constructor reads the parts in
	   /// that order from Keys(). Equality compares both parts, and the hash combines both with
	   /// ObKey.AddHash so it stays consistent with that equality.
	   /// </summary>
	   public class PrimaryKey : Nolics.ORMapper.Base.ObKey
	   {
			/*** Fields of the keys.
			*/
			private System.Guid f__UserId;
			private string f__PropertyName;
			/*** End of the fields.
			*/

			public PrimaryKey(OdbDataProvider _provider, System.Guid p__UserId, string p__PropertyName) : base(_provider)
			{
				this.f__UserId = p__UserId;
				this.f__PropertyName = p__PropertyName;
			}
			
			public PrimaryKey(ObKey key) : base(key)
			{
				object[] keys = key.Keys();
				this.f__UserId = (System.Guid) keys[0];
				this.f__PropertyName = (string) keys[1];
			}
			
			public PrimaryKey(OdbDataProvider _provider, System.DBNull _null) : base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				return f__UserId == ((PrimaryKey) key).f__UserId && f__PropertyName == ((PrimaryKey) key).f__PropertyName;
			}

			protected override int KeysHash()
			{
				return ObKey.AddHash(f__UserId.GetHashCode(), f__PropertyName.GetHashCode());
			}

			public override object[] Keys()
			{
				return new object[] {f__UserId, f__PropertyName};
			}
		}
		
		
	    /// <summary>
	    /// A single-part key holding the UserId that links this row to its Profile; equality and
	    /// hash use only that Guid.
	    /// </summary>
	    public class FK__Parent : Nolics.ORMapper.Base.ObKey
	    {
			/*** Fields of the keys.
			*/
			private System.Guid f__UserId;
			/*** End of the fields.
			*/

			public FK__Parent(OdbDataProvider _provider, System.Guid p__UserId) : base(_provider)
			{
				this.f__UserId = p__UserId;
			}
			
			public FK__Parent(ObKey key) : base(key)
			{
				object[] keys = key.Keys();
				this.f__UserId = (System.Guid) keys[0];
			}
			
			public FK__Parent(OdbDataProvider _provider, System.DBNull _null) : base(_provider, _null)
			{
			}

			protected override bool KeysEqual(ObKey key)
			{
				return f__UserId == ((FK__Parent) key).f__UserId;
			}

			protected override int KeysHash()
			{
				return f__UserId.GetHashCode();
			}

			public override object[] Keys()
			{
				return new object[] {f__UserId};
			}
		}
	}
}


#pragma warning restore 1591
