/*
 * Maps one stored cache-dependency row to an object that tracks its own changes, and adds a query
 * that loads every row whose DateChanged is later than a given time. Each of the six mapped values
 * is held twice: once as the current value and once as the value last loaded or committed. Loading
 * fills both copies and saving sends both. Leaving a transaction either copies the originals back
 * over the current values or makes the current values the new originals. Identity rests on the
 * pair of EventHash and EventName, carried by the nested key type.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;
namespace Telerik.DataAccess
{
    /// <summary>
    /// Table that represents persisted cache dependencies.
    /// </summary>
    [NObject(TableName="sf_DbCacheDependency")]
    [DataSource]
    public class PersistedCacheDependency : IOdbClass, IOdbView, INotifyPropertyChanged
    {        
		/// <summary>
		/// Provider, cache, transaction and state are filled only through the ref arguments passed
		/// to the OdbClassHelper calls, and are read back through the explicit interface
		/// properties.
		/// </summary>
		OdbDataProvider nn_provider;
		ObDataCache nn_cache;
		Transaction nn_transaction;
		OdbObjectStates nn_state;
		/// <summary>
		/// Each _fld__ field holds the current value and its _org__ partner holds the value as last
		/// loaded or committed, so both copies can be serialized and undone.
		/// </summary>
		int _fld__EventHash;
		int _org__EventHash;
		string _fld__EventName;
		string _org__EventName;
		Guid _fld__ObjectID;
		Guid _org__ObjectID;
		string _fld__ObjectType;
		string _org__ObjectType;
		DateTime _fld__DateChanged;
		DateTime _org__DateChanged;
		bool _fld__IsCustomEvent;
		bool _org__IsCustomEvent;
		/// <summary>
		/// Backing delegate for PropertyChanged, passed to OdbClassHelper.PropertyChanged by
		/// FirePropertyChanged.
		/// </summary>
		private PropertyChangedEventHandler PropertyChanged_DECL;
		
				
		/// <summary>
		/// Primary key object. Requiered for derived class generation.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			int f__EventHash;
			string f__EventName;
			public PrimaryKey(OdbDataProvider _provider,int p__EventHash,string p__EventName) : base(_provider)
			{
				f__EventHash = p__EventHash;
				f__EventName = p__EventName;
			}
			/// <summary>
			/// Copies from any key whose Keys() returns an int then a string in that order; any
			/// other layout fails the casts.
			/// </summary>
			public PrimaryKey(ObKey key): base(key)
			{
				object[] key_val = key.Keys();
				f__EventHash = (int)key_val[0];
				f__EventName = (string)key_val[1];
			}
			public PrimaryKey(OdbDataProvider _provider,DBNull _null) : base(_provider,_null)
			{
			}
			/// <summary>
			/// Casts the other key to this type, so it compares only against keys of this class.
			/// </summary>
			protected override bool KeysEqual(ObKey key) 
			{
				return f__EventHash == ((PrimaryKey)key).f__EventHash &&
				f__EventName == ((PrimaryKey)key).f__EventName;
			}
			protected override int KeysHash() 
			{
				// Combines the hashes of both key parts, so two keys that are equal in KeysEqual
				// also hash alike.
				return AddHash(f__EventHash.GetHashCode(),
				f__EventName.GetHashCode());
			}
			public override Object[] Keys()
			{
				return new Object[] { f__EventHash,f__EventName };
			}
		}


		/// <summary>
		/// Default constructor for PersistedCacheDependency.
		/// </summary>
		public PersistedCacheDependency() 
		{
			OdbClassHelper.ContructClass(this); 		
		}
		
		OdbDataProvider IOdbView.Provider
		{
			get {return nn_provider;}
		}
		ObDataCache IOdbView.Cache
		{
			get {return nn_cache;}
		}
		OdbObjectStates IOdbClass.CurrentState
		{
			get {return nn_state;}
		}
		Transaction IOdbClass.CurrentTransaction
		{
			get {return nn_transaction;}
		}
		/// <summary>
		/// EventHash property
		/// </summary>
		[IntegerValue]
		[NControlPropertyAttribute(NControlPropertyTypes.Choice)]
		public virtual int EventHash
		{
			get{return _fld__EventHash;}
			set 
			{
				// The two key properties go through CheckCPAssign and the other properties through
				// CheckAssign; the check runs before the field changes, so the old and new values
				// are both passed in.
				OdbClassHelper.CheckCPAssign(this,"EventHash",_fld__EventHash,value);
				_fld__EventHash = value;
				FirePropertyChanged("EventHash");
			}
		}
		/// <summary>
		/// EventName property
		/// </summary>
		[StringValue(Length=100)]				
		[NControlPropertyAttribute(NControlPropertyTypes.Choice, Ordinal=1)]
		public virtual string EventName
		{
			get{return _fld__EventName;}
			set 
			{
				OdbClassHelper.CheckCPAssign(this,"EventName",_fld__EventName,value);
				_fld__EventName = value;
				FirePropertyChanged("EventName");
			}
		}
		/// <summary>
		/// ObjectID property
		/// </summary>
		[GuidValue]
		public virtual Guid ObjectID
		{
			get{return _fld__ObjectID;}
			set 
			{
				OdbClassHelper.CheckAssign(this,"ObjectID",_fld__ObjectID,value);
				_fld__ObjectID = value;
				FirePropertyChanged("ObjectID");
			}
		}
		/// <summary>
		/// ObjectType property
		/// </summary>
		[StringValue(Length=250)]				
		public virtual string ObjectType
		{
			get{return _fld__ObjectType;}
			set 
			{
				OdbClassHelper.CheckAssign(this,"ObjectType",_fld__ObjectType,value);
				_fld__ObjectType = value;
				FirePropertyChanged("ObjectType");
			}
		}
		/// <summary>
		/// DateChanged property
		/// </summary>
		[DateValue]
		public virtual DateTime DateChanged
		{
			get{return _fld__DateChanged;}
			set 
			{
				OdbClassHelper.CheckAssign(this,"DateChanged",_fld__DateChanged,value);
				_fld__DateChanged = value;
				FirePropertyChanged("DateChanged");
			}
		}
		/// <summary>
		/// IsCustomEvent property
		/// </summary>
		[BooleanValue]
		public virtual bool IsCustomEvent
		{
			get{return _fld__IsCustomEvent;}
			set 
			{
				OdbClassHelper.CheckAssign(this,"IsCustomEvent",_fld__IsCustomEvent,value);
				_fld__IsCustomEvent = value;
				FirePropertyChanged("IsCustomEvent");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged 
		{
			// Synchronized on an instance accessor locks this object, so concurrent subscribe and
			// unsubscribe calls cannot lose handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add {PropertyChanged_DECL += value;}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove {PropertyChanged_DECL -= value;}
		}
		public virtual void FirePropertyChanged(string propertyName)
		{
			OdbClassHelper.PropertyChanged(PropertyChanged_DECL,this,propertyName);
		}
		ObKey IOdbClass.GetPrimaryKey()
		{
			// A zero EventHash counts as unset just like a null name. For example, hash 0 with
			// name "a" still yields the DBNull key, so 0 cannot serve as a real hash value.
			if (_fld__EventHash == 0 ||
				_fld__EventName == null)
				return new PrimaryKey(nn_provider,DBNull.Value);
			return new PrimaryKey(nn_provider,_fld__EventHash,_fld__EventName);
		}
		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass(this,serInfo);
			nn_LoadDSData(serInfo);
			// The load is bracketed by the Begin and End helper calls, and the caller receives
			// whatever view EndLoadClass returns; state, transaction, provider and cache are set
			// by reference there.
			return OdbClassHelper.EndLoadClass(this,serInfo,ref nn_state,ref nn_transaction,ref nn_provider,ref nn_cache);
		}
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			// GetValue with false reads the current value and with true the original, matching the
			// _fld__ and _org__ pair.
			_fld__EventHash = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("EventHash",false));
			_org__EventHash = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("EventHash",true));
			_fld__EventName = (string)serInfo.GetValue("EventName",false);
			_org__EventName = (string)serInfo.GetValue("EventName",true);
			_fld__ObjectID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ObjectID",false));
			_org__ObjectID = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ObjectID",true));
			_fld__ObjectType = (string)serInfo.GetValue("ObjectType",false);
			_org__ObjectType = (string)serInfo.GetValue("ObjectType",true);
			_fld__DateChanged = DateValueAttribute.ValueFromDS(serInfo.GetValue("DateChanged",false));
			_org__DateChanged = DateValueAttribute.ValueFromDS(serInfo.GetValue("DateChanged",true));
			_fld__IsCustomEvent = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("IsCustomEvent",false));
			_org__IsCustomEvent = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("IsCustomEvent",true));
		}
		void IOdbView.LoadedDSData(GroupLoader loader)
		{
			nn_LoadedDSData(loader);
		}
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
		}
		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass(this,serInfo);
			nn_SaveDSData(serInfo);
		}
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			// Both current and original values are sent, presumably so the row can be matched on
			// its original values; each SetValue call also passes the CLR type.
			serInfo.SetValue("EventHash",this,IntegerValueAttribute.ValueToDS(_fld__EventHash),IntegerValueAttribute.ValueToDS(_org__EventHash),typeof(int));
			serInfo.SetValue("EventName",this,_fld__EventName,_org__EventName,typeof(string));
			serInfo.SetValue("ObjectID",this,GuidValueAttribute.ValueToDS(_fld__ObjectID),GuidValueAttribute.ValueToDS(_org__ObjectID),typeof(Guid));
			serInfo.SetValue("ObjectType",this,_fld__ObjectType,_org__ObjectType,typeof(string));
			serInfo.SetValue("DateChanged",this,DateValueAttribute.ValueToDS(_fld__DateChanged),DateValueAttribute.ValueToDS(_org__DateChanged),typeof(DateTime));
			// The flag is written with SaveAsBool instead of a ValueToDS call like the other
			// columns.
			serInfo.SetValue("IsCustomEvent",this,BooleanValueAttribute.SaveAsBool(_fld__IsCustomEvent),BooleanValueAttribute.SaveAsBool(_org__IsCustomEvent),typeof(bool));
		}
		public virtual void Create(Transaction tran,OdbDataProvider provider,ObDataCache cache)
		{
			// Originals are set equal to the current values before creation, so a fresh object
			// starts with no pending difference and an undo leaves the assigned values in place.
			nn_committed();
			OdbClassHelper.CreateClass(this,tran,provider,cache,ref nn_state,ref nn_provider,ref nn_cache);
		}
		void IOdbClass.Undelete()
		{
			OdbClassHelper.UndeleteClass(this,ref nn_state);
		}
		void IOdbView.Attach(OdbDataProvider provider,ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this,provider,cache,ref nn_state,ref nn_provider,ref nn_cache);
		}
		public virtual void Delete()
		{
			// The derived-class hook runs before the state is marked deleted.
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this,ref nn_state);
		}
		protected virtual void nn_DeleteObject()
		{
		}
		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}
		protected virtual void nn_verifyData()
		{
			// Null strings pass; the limits match the StringValue lengths, so a 101-character
			// EventName throws LengthException before commit.
			if (EventName != null && EventName.Length > 100) throw new LengthException("EventName",100);
			if (ObjectType != null && ObjectType.Length > 250) throw new LengthException("ObjectType",250);
		}
		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this,tran,ref nn_transaction,ref nn_state);
		}
		void IOdbClass.Leave(Transaction tran,bool undo)
		{
			OdbClassHelper.LeaveTransaction(this,tran,undo,ref nn_transaction,ref nn_state);
			// The helper updates transaction and state first; then undo restores values, while
			// commit accepts them as the new originals.
			if (undo)
				nn_undo();
			else
				nn_committed();
		}
		protected virtual void nn_undo()
		{
			_fld__EventHash = _org__EventHash;
			_fld__EventName = _org__EventName;
			_fld__ObjectID = _org__ObjectID;
			_fld__ObjectType = _org__ObjectType;
			_fld__DateChanged = _org__DateChanged;
			_fld__IsCustomEvent = _org__IsCustomEvent;
		}
		protected virtual void nn_committed()
		{
			_org__EventHash = _fld__EventHash;
			_org__EventName = _fld__EventName;
			_org__ObjectID = _fld__ObjectID;
			_org__ObjectType = _fld__ObjectType;
			_org__DateChanged = _fld__DateChanged;
			_org__IsCustomEvent = _fld__IsCustomEvent;
		}

		ObKey IOdbClass.GetForeignKey(int index)
		{
			return nn_GetForeignKey(index);
		}
		ObKey IOdbClass.GetForeignKey(Type keyType)
		{
			return nn_GetForeignKey(keyType);
		}
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			// No foreign keys are defined, so both overloads return null unless overridden.
			return null;
		}
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			return null;
		}
	}
	/// <summary>
	/// Procedure that is used for QueryProcedure.
	/// </summary>
	[QueryProcedure("GetCacheDependency",ProcedureName="sf_GetCacheDependency")]
	[ToolboxItem(false)]
	public class GetCacheDependency : QueryProcedure<PersistedCacheDependency>
	{
		/// <summary>
		/// No original copy is kept for this value, unlike the table class.
		/// </summary>
		DateTime _fld__LastCheck;
		/// <summary>
		/// Empty constructor for GetCacheDependency. 
		/// </summary>
		public GetCacheDependency()
		{
		}
		/// <summary>
		/// LastCheck property
		/// </summary>
		[DateValue]
		[QueryCondition(QueryCondition.GreaterThan,ConditionField="DateChanged")]
		public virtual DateTime LastCheck
		{
			get{return _fld__LastCheck;}
			set 
			{
				// Unlike the table properties, setting this raises no change event and runs no
				// assign check.
				_fld__LastCheck = value;
			}
		}
		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{
			base.nn_SaveQueryData(serInfo);
			// The same value is passed as both current and original, since the query has only one
			// copy.
			serInfo.SetValue("LastCheck",this,DateValueAttribute.ValueToDS(_fld__LastCheck),DateValueAttribute.ValueToDS(_fld__LastCheck),typeof(DateTime));
		}
		/// <summary>
		/// Used to execute query.
		/// </summary>
		public static GetCacheDependency GetResults(DateTime p__LastCheck)
		{
			GetCacheDependency query = new GetCacheDependency();
			query.LastCheck = p__LastCheck;
			// The condition must be set before LoadAll, because it is read when the query data is
			// saved.
			query.LoadAll();
			return query;
		}
	}
	/// <summary>
	/// Procedure that is used for QueryProcedure.
	/// </summary>
	[ToolboxItem(typeof(QueryToolBoxItem))]
	public class GetCacheDependency_TB : Query
	{
		public override Type ActualType()
		{
			// The toolbox entry stands in for the hidden query class and reports that class as the
			// type to use.
			return typeof(GetCacheDependency);
		}
		public GetCacheDependency_TB()
		{
		}
	}
}
