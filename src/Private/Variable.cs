/*
 * Maps one stored name and value pair to an object that tracks its own changes and is identified
 * by its name. Each value keeps a current copy and a copy as last loaded or committed; loading and
 * saving pass both, and leaving a transaction either restores the current values from the
 * originals or accepts them as new originals.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.CompilerServices;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;
namespace Telerik.DataAccess.Private
{
	/// <summary>
	/// Table that represtents DataAccessVariable
	/// </summary>
	[NObject(TableName="sf_DataAccessVariables", ClassName="DataAccessVariable")]
	[DataSource]
	public class Variable : IOdbClass, IOdbView, INotifyPropertyChanged
	{        
		OdbDataProvider nn_provider;
		ObDataCache nn_cache;
		Transaction nn_transaction;
		OdbObjectStates nn_state;
		/// <summary>
		/// _fld__ holds the current value and _org__ the value last loaded or committed.
		/// </summary>
		string _fld__Name;
		string _org__Name;
		string _fld__Value;
		string _org__Value;
		private PropertyChangedEventHandler PropertyChanged_DECL;

		/// <summary>
		/// Primary key object. Requiered for derived class generation.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			string f__Name;
			public PrimaryKey(OdbDataProvider _provider,string p__Name) : base(_provider)
			{
				f__Name = p__Name;
			}
			/// <summary>
			/// Expects Keys() to return a single string in its first slot.
			/// </summary>
			public PrimaryKey(ObKey key): base(key)
			{
				object[] key_val = key.Keys();
				f__Name = (string)key_val[0];
			}
			public PrimaryKey(OdbDataProvider _provider,DBNull _null) : base(_provider,_null)
			{
			}
			protected override bool KeysEqual(ObKey key) 
			{
				return f__Name == ((PrimaryKey)key).f__Name;
			}
			protected override int KeysHash() 
			{
				// Only the name is hashed; this relies on f__Name having been set from a non-null
				// name.
				return f__Name.GetHashCode();
			}
			public override Object[] Keys()
			{
				return new Object[] { f__Name };
			}
		}


		/// <summary>
		/// Default constructor for Variable.
		/// </summary>
		public Variable() 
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
		/// Name property
		/// </summary>
		[StringValue(Length=50)]				
		[NControlPropertyAttribute(NControlPropertyTypes.Choice)]
		public virtual string Name
		{
			get{return _fld__Name;}
			set 
			{
				// Name is the key and uses CheckCPAssign, while Value uses CheckAssign; each check
				// sees the old value before the field changes.
				OdbClassHelper.CheckCPAssign(this,"Name",_fld__Name,value);
				_fld__Name = value;
				FirePropertyChanged("Name");
			}
		}
		/// <summary>
		/// Value property
		/// </summary>
		[StringValue(Length=256)]				
		public virtual string Value
		{
			get{return _fld__Value;}
			set 
			{
				OdbClassHelper.CheckAssign(this,"Value",_fld__Value,value);
				_fld__Value = value;
				FirePropertyChanged("Value");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged 
		{
			// Synchronized locks this instance, so concurrent subscribe and unsubscribe calls
			// cannot lose handlers.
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
			// With no name set, the key is the DBNull form; for example, a new Variable with no
			// Name assigned has no usable identity yet.
			if (_fld__Name == null)
				return new PrimaryKey(nn_provider,DBNull.Value);
			return new PrimaryKey(nn_provider,_fld__Name);
		}
		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass(this,serInfo);
			nn_LoadDSData(serInfo);
			// State, transaction, provider and cache are set by reference inside EndLoadClass, and
			// its result is what the caller receives.
			return OdbClassHelper.EndLoadClass(this,serInfo,ref nn_state,ref nn_transaction,ref nn_provider,ref nn_cache);
		}
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			_fld__Name = (string)serInfo.GetValue("Name",false);
			_org__Name = (string)serInfo.GetValue("Name",true);
			_fld__Value = (string)serInfo.GetValue("Value",false);
			_org__Value = (string)serInfo.GetValue("Value",true);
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
			// Current and original values go out together, so the saved data carries both copies
			// of the row.
			serInfo.SetValue("Name",this,_fld__Name,_org__Name,typeof(string));
			serInfo.SetValue("Value",this,_fld__Value,_org__Value,typeof(string));
		}
		public virtual void Create(Transaction tran,OdbDataProvider provider,ObDataCache cache)
		{
			// Originals are made equal to the current values first, so an undo right after
			// creation keeps what was assigned.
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
			// Null values pass; a 51-character name or a 257-character value throws
			// LengthException, matching the StringValue lengths.
			if (Name != null && Name.Length > 50) throw new LengthException("Name",50);
			if (Value != null && Value.Length > 256) throw new LengthException("Value",256);
		}
		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this,tran,ref nn_transaction,ref nn_state);
		}
		void IOdbClass.Leave(Transaction tran,bool undo)
		{
			OdbClassHelper.LeaveTransaction(this,tran,undo,ref nn_transaction,ref nn_state);
			// After the helper leaves the transaction, undo copies originals back over the current
			// values, and commit copies the current values into the originals.
			if (undo)
				nn_undo();
			else
				nn_committed();
		}
		protected virtual void nn_undo()
		{
			_fld__Name = _org__Name;
			_fld__Value = _org__Value;
		}
		protected virtual void nn_committed()
		{
			_org__Name = _fld__Name;
			_org__Value = _fld__Value;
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
			// The table has no foreign keys; derived classes may override both hooks.
			return null;
		}
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			return null;
		}
	}
}
