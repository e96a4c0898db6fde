/*
 * Maps one membership user row to an object that the ORMapper loads, saves, verifies and tracks
 * inside transactions. Each column lives in a pair of fields: a current value, changed through
 * setters that call OdbClassHelper checks and raise PropertyChanged, and an original value that
 * loading fills, a commit snapshot overwrites and an undo copies back. Links to Application and
 * Profile are resolved on demand from the ApplicationId and UserId keys. The Roles relation is
 * built from UsersInRole rows keyed by this user's primary key. BeginCommit enforces mandatory and
 * length rules, and the VerifyObject hook derives lowercased columns, clamps early dates, and on
 * delete removes role rows and the profile in the same transaction.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Security.Permissions;
using System.Security;
using Nolics.ORMapper.Base;

namespace Telerik.DataAccess.AspnetProviders
{
	/// <summary>
	/// Maps the class to the users table named in NObject. Each property's value attribute
	/// describes its column, and a FieldName argument overrides the column name, as it does for the
	/// four failed-attempt columns.
	/// </summary>
	[DataSource]
	[NObject(TableName = "telerik_Users")]
	public class User:
		IOdbClass, IOdbView, INotifyPropertyChanged, IOdbEventCreate, IOdbEventVerify
	{
		/// <summary>
		/// Provider, cache, transaction and object state are never assigned directly in this class.
		/// They change only when passed by ref into OdbClassHelper calls such as EndLoadClass,
		/// CreateClass, AttachProvider, DeleteClass, JoinTransaction and LeaveTransaction, and the
		/// explicit interface properties below read them back.
		/// </summary>
		OdbDataProvider nn_provider;
		ObDataCache nn_cache;
		Transaction nn_transaction;
		OdbObjectStates nn_state;
		/// <summary>
		/// Every column has a _fld__ field with the current value and an _org__ field with the
		/// original value. nn_committed copies _fld__ into _org__, nn_undo copies back, and loading
		/// and saving pass both. Setters change only the _fld__ side.
		/// </summary>
		protected Guid _fld__UserId;
		protected Guid _org__UserId;
		protected Guid _fld__ApplicationId;
		protected Guid _org__ApplicationId;
		/// <summary>
		/// Holds the resolved Application for ApplicationId. It has no _org__ copy; instead it is
		/// unresolved whenever ApplicationId is set, loaded or undone, so the next Application read
		/// resolves it from the current key.
		/// </summary>
		protected LinkToValue<Application> _fld__Application;
		protected string _fld__UserName;
		protected string _org__UserName;
		protected string _fld__LoweredUserName;
		protected string _org__LoweredUserName;
		protected string _fld__MobileAlias;
		protected string _org__MobileAlias;
		protected bool _fld__IsAnonymous;
		protected bool _org__IsAnonymous;
		protected DateTime _fld__LastActivityDate;
		protected DateTime _org__LastActivityDate;
		protected string _fld__Password;
		protected string _org__Password;
		protected System.Web.Security.MembershipPasswordFormat _fld__PasswordFormat;
		protected System.Web.Security.MembershipPasswordFormat _org__PasswordFormat;
		protected string _fld__PasswordSalt;
		protected string _org__PasswordSalt;
		protected string _fld__MobilePIN;
		protected string _org__MobilePIN;
		protected string _fld__Email;
		protected string _org__Email;
		protected string _fld__LoweredEmail;
		protected string _org__LoweredEmail;
		protected string _fld__PasswordQuestion;
		protected string _org__PasswordQuestion;
		protected string _fld__PasswordAnswer;
		protected string _org__PasswordAnswer;
		protected bool _fld__IsApproved;
		protected bool _org__IsApproved;
		protected bool _fld__IsLockedOut;
		protected bool _org__IsLockedOut;
		protected DateTime _fld__CreationDate;
		protected DateTime _org__CreationDate;
		protected DateTime _fld__LastLoginDate;
		protected DateTime _org__LastLoginDate;
		protected DateTime _fld__LastPasswordChangedDate;
		protected DateTime _org__LastPasswordChangedDate;
		protected DateTime _fld__LastLockoutDate;
		protected DateTime _org__LastLockoutDate;
		protected int _fld__FailedPasswordAttemptCount;
		protected int _org__FailedPasswordAttemptCount;
		protected DateTime _fld__FailedPasswordAttemptWindowStart;
		protected DateTime _org__FailedPasswordAttemptWindowStart;
		protected int _fld__FailedPasswordAnswerAttemptCount;
		protected int _org__FailedPasswordAnswerAttemptCount;
		protected DateTime _fld__FailedPasswordAnswerAttemptWindowStart;
		protected DateTime _org__FailedPasswordAnswerAttemptWindowStart;
		protected string _fld__Comment;
		protected string _org__Comment;
		/// <summary>
		/// Created lazily by Roles or Roles_static and replaced with a fresh relation on every
		/// load. It is not part of the undo or commit snapshot.
		/// </summary>
		protected Relation__Roles _fld__Roles;
		/// <summary>
		/// Resolved from UserId rather than from a column of its own, so it is unresolved whenever
		/// UserId is set, loaded or undone.
		/// </summary>
		protected LinkToValue<Profile> _fld__Profile;
		/// <summary>
		/// Both constructors call OdbClassHelper.ContructClass before touching any property, so
		/// that call always comes first.
		/// </summary>
		public User() { OdbClassHelper.ContructClass(this); }

		/// <summary>
		/// These explicit implementations stay off the public surface. Code reaches them by casting
		/// to IOdbView or IOdbClass, as the link getters and key methods here do with
		/// ((IOdbView)this).Provider.
		/// </summary>
		OdbDataProvider IOdbView.Provider { get { return nn_provider; } }
		ObDataCache IOdbView.Cache { get { return nn_cache; } }
		OdbObjectStates IOdbClass.CurrentState { get { return nn_state; } }
		Transaction IOdbClass.CurrentTransaction { get { return nn_transaction; } }

		/// <summary>
		/// Primary key column. The setter uses CheckCPAssign rather than CheckAssign. After storing
		/// the value it also drops the cached Profile and refreshes FK__Profile, because the
		/// Profile link is keyed by this same UserId.
		/// </summary>
		[NControlProperty(NControlPropertyTypes.PrimaryKey)]
		[GuidValue]
		public virtual Guid UserId
		{
			get { return _fld__UserId; }
			set
			{
				OdbClassHelper.CheckCPAssign(this, "UserId", _fld__UserId, value);
				_fld__UserId = value;
				FirePropertyChanged("UserId");
				_fld__Profile.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Profile));
			}
		}

		/// <summary>
		/// Shares the unique index User_idx with LoweredUserName (Order=1), so a lowered user name
		/// can occur only once per application id. Setting it unresolves the cached Application and
		/// refreshes FK__Application so the link follows the new id.
		/// </summary>
		[Index("User_idx", Unique = true)]
		[GuidValue]
		public virtual Guid ApplicationId
		{
			get { return _fld__ApplicationId; }
			set
			{
				OdbClassHelper.CheckAssign(this, "ApplicationId", _fld__ApplicationId, value);
				_fld__ApplicationId = value;
				FirePropertyChanged("ApplicationId");
				_fld__Application.Unresolve();
				OdbClassHelper.UpdateFK(this, typeof(FK__Application));
			}
		}

		/// <summary>
		/// Navigational view of ApplicationId. Guid.Empty means no application, and the getter
		/// resolves to null without looking up a key. The setter never stores the object itself: it
		/// writes the linked object's first key value, or Guid.Empty for null, through the
		/// ApplicationId setter, which then drops the cached link.
		/// </summary>
		[LinkTo(LinkFields="ApplicationId", Indexed=true, Constraint=ConstraintModes.Restricted)]
		public virtual Application Application
		{
			get
			{
				if (_fld__ApplicationId == Guid.Empty)
				{
					_fld__Application.ResolveNull();
				}
				else
				{
					// Every read builds a fresh key for the current id and passes this object as
					// owner; any reuse of an earlier lookup is left to LinkToValue.
					_fld__Application.Resolve(new Application.PrimaryKey(((IOdbView)this).Provider, _fld__ApplicationId), this);
				}
				return _fld__Application.Value;
			}
			set
			{
				OdbClassHelper.CheckLinkAssign(this, "Application", _fld__Application, value);
				if (value == null)
				{
					this.ApplicationId = Guid.Empty;
				}
				else
				{
					// The cast assumes the linked key's first element is a Guid, matching the
					// single-Guid Application.PrimaryKey the getter builds; any other type throws
					// InvalidCastException.
					object[] aKeys = ((IOdbClass)value).GetPrimaryKey().Keys();
					this.ApplicationId = (Guid)aKeys[0];
				}
			}
		}

		/// <summary>
		/// Mandatory and at most 250 characters; nn_verifyData enforces both at BeginCommit.
		/// VerifyObject also reads it to derive LoweredUserName, so it must not be null by then.
		/// </summary>
		[StringValue(Length=250, Mandatory = true)]
		public virtual string UserName
		{
			get { return _fld__UserName; }
			set
			{
				OdbClassHelper.CheckAssign(this, "UserName", _fld__UserName, value);
				_fld__UserName = value;
				FirePropertyChanged("UserName");
			}
		}

		/// <summary>
		/// VerifyObject overwrites this with UserName.ToLower() for every object that is not
		/// deleted, so a value assigned directly is replaced. ToLower uses the current culture.
		/// </summary>
		[Index("User_idx", Order=1, Unique = true)]
		[StringValue(Length=250, Mandatory = true)]
		public virtual string LoweredUserName
		{
			get { return _fld__LoweredUserName; }
			set
			{
				OdbClassHelper.CheckAssign(this, "LoweredUserName", _fld__LoweredUserName, value);
				_fld__LoweredUserName = value;
				FirePropertyChanged("LoweredUserName");
			}
		}

		/// <summary>
		/// Optional, at most 16 characters; nn_verifyData checks the length only when a value is
		/// present. MobilePIN follows the same rule.
		/// </summary>
		[StringValue(Length=16)]
		public virtual string MobileAlias
		{
			get { return _fld__MobileAlias; }
			set
			{
				OdbClassHelper.CheckAssign(this, "MobileAlias", _fld__MobileAlias, value);
				_fld__MobileAlias = value;
				FirePropertyChanged("MobileAlias");
			}
		}

		/// <summary>
		/// Flags are saved through SaveAsBool and read back through
		/// BooleanValueAttribute.ValueFromDS, like IsApproved and IsLockedOut.
		/// </summary>
		[BooleanValue]
		public virtual bool IsAnonymous
		{
			get { return _fld__IsAnonymous; }
			set
			{
				OdbClassHelper.CheckAssign(this, "IsAnonymous", _fld__IsAnonymous, value);
				_fld__IsAnonymous = value;
				FirePropertyChanged("IsAnonymous");
			}
		}

		[DateValue]
		public virtual DateTime LastActivityDate
		{
			get { return _fld__LastActivityDate; }
			set
			{
				OdbClassHelper.CheckAssign(this, "LastActivityDate", _fld__LastActivityDate, value);
				_fld__LastActivityDate = value;
				FirePropertyChanged("LastActivityDate");
			}
		}

		/// <summary>
		/// Mandatory, at most 128 characters. SetPassword sets it together with PasswordSalt and
		/// PasswordFormat; this class stores the string as given.
		/// </summary>
		[StringValue(Length=128, Mandatory = true)]
		public virtual string Password
		{
			get { return _fld__Password; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Password", _fld__Password, value);
				_fld__Password = value;
				FirePropertyChanged("Password");
			}
		}

		/// <summary>
		/// The column holds the enum's numeric value: nn_SaveDSData casts it to int, and
		/// nn_LoadDSData converts it back through EnumValueAttribute.ValueFromDS.
		/// </summary>
		[EnumValue]
		public virtual System.Web.Security.MembershipPasswordFormat PasswordFormat
		{
			get { return _fld__PasswordFormat; }
			set
			{
				OdbClassHelper.CheckAssign(this, "PasswordFormat", _fld__PasswordFormat, value);
				_fld__PasswordFormat = value;
				FirePropertyChanged("PasswordFormat");
			}
		}

		/// <summary>
		/// Mandatory: null fails nn_verifyData, but an empty string passes, because only null and
		/// lengths over 128 are checked.
		/// </summary>
		[StringValue(Length=128, Mandatory = true)]
		public virtual string PasswordSalt
		{
			get { return _fld__PasswordSalt; }
			set
			{
				OdbClassHelper.CheckAssign(this, "PasswordSalt", _fld__PasswordSalt, value);
				_fld__PasswordSalt = value;
				FirePropertyChanged("PasswordSalt");
			}
		}

		[StringValue(Length=16)]
		public virtual string MobilePIN
		{
			get { return _fld__MobilePIN; }
			set
			{
				OdbClassHelper.CheckAssign(this, "MobilePIN", _fld__MobilePIN, value);
				_fld__MobilePIN = value;
				FirePropertyChanged("MobilePIN");
			}
		}

		/// <summary>
		/// Optional, at most 256 characters. VerifyObject keeps LoweredEmail in step and leaves it
		/// null when Email is null.
		/// </summary>
		[StringValue(Length=256)]
		public virtual string Email
		{
			get { return _fld__Email; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Email", _fld__Email, value);
				_fld__Email = value;
				FirePropertyChanged("Email");
			}
		}

		[StringValue(Length=256)]
		public virtual string LoweredEmail
		{
			get { return _fld__LoweredEmail; }
			set
			{
				OdbClassHelper.CheckAssign(this, "LoweredEmail", _fld__LoweredEmail, value);
				_fld__LoweredEmail = value;
				FirePropertyChanged("LoweredEmail");
			}
		}

		[StringValue(Length=256)]
		public virtual string PasswordQuestion
		{
			get { return _fld__PasswordQuestion; }
			set
			{
				OdbClassHelper.CheckAssign(this, "PasswordQuestion", _fld__PasswordQuestion, value);
				_fld__PasswordQuestion = value;
				FirePropertyChanged("PasswordQuestion");
			}
		}

		[StringValue(Length=128)]
		public virtual string PasswordAnswer
		{
			get { return _fld__PasswordAnswer; }
			set
			{
				OdbClassHelper.CheckAssign(this, "PasswordAnswer", _fld__PasswordAnswer, value);
				_fld__PasswordAnswer = value;
				FirePropertyChanged("PasswordAnswer");
			}
		}

		[BooleanValue]
		public virtual bool IsApproved
		{
			get { return _fld__IsApproved; }
			set
			{
				OdbClassHelper.CheckAssign(this, "IsApproved", _fld__IsApproved, value);
				_fld__IsApproved = value;
				FirePropertyChanged("IsApproved");
			}
		}

		[BooleanValue]
		public virtual bool IsLockedOut
		{
			get { return _fld__IsLockedOut; }
			set
			{
				OdbClassHelper.CheckAssign(this, "IsLockedOut", _fld__IsLockedOut, value);
				_fld__IsLockedOut = value;
				FirePropertyChanged("IsLockedOut");
			}
		}

		[DateValue]
		public virtual DateTime CreationDate
		{
			get { return _fld__CreationDate; }
			set
			{
				OdbClassHelper.CheckAssign(this, "CreationDate", _fld__CreationDate, value);
				_fld__CreationDate = value;
				FirePropertyChanged("CreationDate");
			}
		}

		[DateValue]
		public virtual DateTime LastLoginDate
		{
			get { return _fld__LastLoginDate; }
			set
			{
				OdbClassHelper.CheckAssign(this, "LastLoginDate", _fld__LastLoginDate, value);
				_fld__LastLoginDate = value;
				FirePropertyChanged("LastLoginDate");
			}
		}

		[DateValue]
		public virtual DateTime LastPasswordChangedDate
		{
			get { return _fld__LastPasswordChangedDate; }
			set
			{
				OdbClassHelper.CheckAssign(this, "LastPasswordChangedDate", _fld__LastPasswordChangedDate, value);
				_fld__LastPasswordChangedDate = value;
				FirePropertyChanged("LastPasswordChangedDate");
			}
		}

		[DateValue]
		public virtual DateTime LastLockoutDate
		{
			get { return _fld__LastLockoutDate; }
			set
			{
				OdbClassHelper.CheckAssign(this, "LastLockoutDate", _fld__LastLockoutDate, value);
				_fld__LastLockoutDate = value;
				FirePropertyChanged("LastLockoutDate");
			}
		}

		/// <summary>
		/// The column name FailedPassAttemptCount differs from the property name. The load and save
		/// code spells the column name out, so it has to change together with this attribute.
		/// </summary>
		[IntegerValue(FieldName="FailedPassAttemptCount")]
		public virtual int FailedPasswordAttemptCount
		{
			get { return _fld__FailedPasswordAttemptCount; }
			set
			{
				OdbClassHelper.CheckAssign(this, "FailedPasswordAttemptCount", _fld__FailedPasswordAttemptCount, value);
				_fld__FailedPasswordAttemptCount = value;
				FirePropertyChanged("FailedPasswordAttemptCount");
			}
		}

		[DateValue(FieldName="FailedPassAttemptWndStart")]
		public virtual DateTime FailedPasswordAttemptWindowStart
		{
			get { return _fld__FailedPasswordAttemptWindowStart; }
			set
			{
				OdbClassHelper.CheckAssign(this, "FailedPasswordAttemptWindowStart", _fld__FailedPasswordAttemptWindowStart, value);
				_fld__FailedPasswordAttemptWindowStart = value;
				FirePropertyChanged("FailedPasswordAttemptWindowStart");
			}
		}

		[IntegerValue(FieldName="FailedPassAnsAttemptCount")]
		public virtual int FailedPasswordAnswerAttemptCount
		{
			get { return _fld__FailedPasswordAnswerAttemptCount; }
			set
			{
				OdbClassHelper.CheckAssign(this, "FailedPasswordAnswerAttemptCount", _fld__FailedPasswordAnswerAttemptCount, value);
				_fld__FailedPasswordAnswerAttemptCount = value;
				FirePropertyChanged("FailedPasswordAnswerAttemptCount");
			}
		}

		[DateValue(FieldName="FailedPassAnsAttemptWndStart")]
		public virtual DateTime FailedPasswordAnswerAttemptWindowStart
		{
			get { return _fld__FailedPasswordAnswerAttemptWindowStart; }
			set
			{
				OdbClassHelper.CheckAssign(this, "FailedPasswordAnswerAttemptWindowStart", _fld__FailedPasswordAnswerAttemptWindowStart, value);
				_fld__FailedPasswordAnswerAttemptWindowStart = value;
				FirePropertyChanged("FailedPasswordAnswerAttemptWindowStart");
			}
		}

		/// <summary>
		/// No length is given, so nn_verifyData puts no limit on Comment.
		/// </summary>
		[StringValue]
		public virtual string Comment
		{
			get { return _fld__Comment; }
			set
			{
				OdbClassHelper.CheckAssign(this, "Comment", _fld__Comment, value);
				_fld__Comment = value;
				FirePropertyChanged("Comment");
			}
		}

		/// <summary>
		/// Each read calls DoAutoRefresh with a key built from this user's primary key, matched
		/// against UsersInRole's User_lnk. Code that must not run that refresh, such as group
		/// loading, uses Roles_static, which returns the same instance.
		/// </summary>
		[RelationTo(ChildLinkProperty="User_lnk", Transient=true)]
		public virtual Relation__Roles Roles
		{
			get
			{
				if (_fld__Roles == null)
				{
					_fld__Roles = new Relation__Roles(this, "User_lnk", false);
				}
				_fld__Roles.DoAutoRefresh(new UsersInRole.FK__User_lnk(((IOdbClass)this).GetPrimaryKey()));
				return _fld__Roles;
			}
		}

		/// <summary>
		/// The same lazily created relation as Roles, but with no refresh call, so it returns
		/// whatever the relation already holds.
		/// </summary>
		public virtual Relation__Roles Roles_static
		{
			get
			{
				if (_fld__Roles == null)
				{
					_fld__Roles = new Relation__Roles(this, "User_lnk", false);
				}
				return _fld__Roles;
			}
		}

		/// <summary>
		/// Linked through UserId with Indexed=false; as with Application, a Guid.Empty key resolves
		/// to null. Assigning a profile copies its first key value into UserId through the UserId
		/// setter, so it rewrites this user's own primary key.
		/// </summary>
		[LinkTo(LinkFields="UserId", Constraint=ConstraintModes.Restricted, Indexed=false)]
		public virtual Profile Profile
		{
			get
			{
				if (_fld__UserId == Guid.Empty)
				{
					_fld__Profile.ResolveNull();
				}
				else
				{
					_fld__Profile.Resolve(new Profile.PrimaryKey(((IOdbView)this).Provider, _fld__UserId), this);
				}
				return _fld__Profile.Value;
			}
			set
			{
				OdbClassHelper.CheckLinkAssign(this, "Profile", _fld__Profile, value);
				if (value == null)
				{
					this.UserId = Guid.Empty;
				}
				else
				{
					object[] aKeys = ((IOdbClass)value).GetPrimaryKey().Keys();
					this.UserId = (Guid)aKeys[0];
				}
			}
		}

		/// <summary>
		/// Primary key wrapper for the single UserId component. KeysEqual and KeysHash use only
		/// that Guid, and KeysEqual casts the other key to PrimaryKey, so it expects a key of this
		/// type. The DBNull constructor stores no id; GetPrimaryKey uses it while UserId is
		/// Guid.Empty.
		/// </summary>
		public class PrimaryKey : ObKey
		{
			private Guid f__UserId;
			public PrimaryKey(OdbDataProvider _provider, Guid p__UserId)
                : base(_provider)
            {
                f__UserId = p__UserId;
			}
			/// <summary>
			/// Copies the id from another key's first component, which must be a Guid or the cast
			/// throws.
			/// </summary>
			public PrimaryKey(ObKey key)
                : base(key)
            {
                object[] aKeys = key.Keys();
                f__UserId = (Guid)aKeys[0];
			}
			public PrimaryKey(OdbDataProvider _provider, DBNull _null)
                : base(_provider, _null)
            {
			}
			protected override bool KeysEqual(ObKey key)
			{
                return f__UserId == ((PrimaryKey)key).f__UserId;
			}
			protected override int KeysHash() { return f__UserId.GetHashCode(); }
			public override object[] Keys() { return new object[] { f__UserId }; }
		}
		/// <summary>
		/// Foreign key to Application, built by the GetForeignKey overloads from ApplicationId,
		/// with the same single-Guid layout as PrimaryKey.
		/// </summary>
		public class FK__Application : ObKey
		{
			private Guid f__ApplicationId;
			public FK__Application(OdbDataProvider _provider, Guid p__ApplicationId)
                : base(_provider)
            {
                f__ApplicationId = p__ApplicationId;
			}
			public FK__Application(ObKey key)
                : base(key)
            {
                object[] aKeys = key.Keys();
                f__ApplicationId = (Guid)aKeys[0];
			}
			public FK__Application(OdbDataProvider _provider, DBNull _null)
                : base(_provider, _null)
            {
			}
			protected override bool KeysEqual(ObKey key)
			{
                return f__ApplicationId == ((FK__Application)key).f__ApplicationId;
			}
			protected override int KeysHash() { return f__ApplicationId.GetHashCode(); }
			public override object[] Keys() { return new object[] { f__ApplicationId }; }
		}
		/// <summary>
		/// Typed collection of UsersInRole rows. Its constructor forwards the third argument as
		/// fLoaded, and every call here passes false.
		/// </summary>
		public class Relation__Roles : Relation<UsersInRole>
		{
			public Relation__Roles(IOdbClass parent, string linkProperty, bool fLoaded)
                : base(parent, linkProperty, fLoaded)
            {
			}
		}
		/// <summary>
		/// Foreign key for the Profile link. It carries the same UserId value as PrimaryKey but is
		/// a separate type, and GetForeignKey(Type) matches on that type.
		/// </summary>
		public class FK__Profile : ObKey
		{
			private Guid f__UserId;
			public FK__Profile(OdbDataProvider _provider, Guid p__UserId)
                : base(_provider)
            {
                f__UserId = p__UserId;
			}
			public FK__Profile(ObKey key)
                : base(key)
            {
                object[] aKeys = key.Keys();
                f__UserId = (Guid)aKeys[0];
			}
			public FK__Profile(OdbDataProvider _provider, DBNull _null)
                : base(_provider, _null)
            {
			}
			protected override bool KeysEqual(ObKey key)
			{
                return f__UserId == ((FK__Profile)key).f__UserId;
			}
			protected override int KeysHash() { return f__UserId.GetHashCode(); }
			public override object[] Keys() { return new object[] { f__UserId }; }
		}


		/// <summary>
		/// Setters raise this after storing a new value. Load, undo and commit write fields
		/// directly, so they raise no change notifications.
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		public virtual void FirePropertyChanged(string propertyName) { OdbClassHelper.PropertyChanged(PropertyChanged, this, propertyName); }

		/// <summary>
		/// Guid.Empty stands for no key, so a DBNull key is returned instead of one that wraps an
		/// empty Guid. Each call builds a new key object.
		/// </summary>
		ObKey IOdbClass.GetPrimaryKey()
		{
			if (_fld__UserId == Guid.Empty)
				return new PrimaryKey(nn_provider, DBNull.Value);
			return new PrimaryKey(nn_provider, _fld__UserId);
		}

		/// <summary>
		/// Order matters here. BeginLoadClass runs before any field is read, and EndLoadClass runs
		/// after and gets state, transaction, provider and cache by ref. The caller receives
		/// EndLoadClass's return value.
		/// </summary>
		IOdbView IOdbView.LoadDSData(OdbSerializationLoad serInfo)
		{
			OdbClassHelper.BeginLoadClass(this, serInfo);
			nn_LoadDSData(serInfo);
			return OdbClassHelper.EndLoadClass(this, serInfo,
                ref nn_state, ref nn_transaction, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Each column is read twice: false gives the current value for _fld__, true gives the
		/// original for _org__. Fields are written directly and bypass the setters, so no assign
		/// checks or PropertyChanged run. Non-string columns go through their attribute's
		/// ValueFromDS, and the failed-attempt columns use their FieldName spellings.
		/// </summary>
		protected virtual void nn_LoadDSData(OdbSerializationLoad serInfo)
		{
			this._fld__UserId = GuidValueAttribute.ValueFromDS(serInfo.GetValue("UserId", false));
			this._org__UserId = GuidValueAttribute.ValueFromDS(serInfo.GetValue("UserId", true));
			this._fld__ApplicationId = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ApplicationId", false));
			this._org__ApplicationId = GuidValueAttribute.ValueFromDS(serInfo.GetValue("ApplicationId", true));
			// ApplicationId may have changed, so any cached Application is dropped before the next
			// read.
			this._fld__Application.Unresolve();
			this._fld__UserName = (string)serInfo.GetValue("UserName", false);
			this._org__UserName = (string)serInfo.GetValue("UserName", true);
			this._fld__LoweredUserName = (string)serInfo.GetValue("LoweredUserName", false);
			this._org__LoweredUserName = (string)serInfo.GetValue("LoweredUserName", true);
			this._fld__MobileAlias = (string)serInfo.GetValue("MobileAlias", false);
			this._org__MobileAlias = (string)serInfo.GetValue("MobileAlias", true);
			this._fld__IsAnonymous = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("IsAnonymous", false));
			this._org__IsAnonymous = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("IsAnonymous", true));
			this._fld__LastActivityDate = DateValueAttribute.ValueFromDS(serInfo.GetValue("LastActivityDate", false));
			this._org__LastActivityDate = DateValueAttribute.ValueFromDS(serInfo.GetValue("LastActivityDate", true));
			this._fld__Password = (string)serInfo.GetValue("Password", false);
			this._org__Password = (string)serInfo.GetValue("Password", true);
			this._fld__PasswordFormat = (System.Web.Security.MembershipPasswordFormat)EnumValueAttribute.ValueFromDS(serInfo.GetValue("PasswordFormat", false));
			this._org__PasswordFormat = (System.Web.Security.MembershipPasswordFormat)EnumValueAttribute.ValueFromDS(serInfo.GetValue("PasswordFormat", true));
			this._fld__PasswordSalt = (string)serInfo.GetValue("PasswordSalt", false);
			this._org__PasswordSalt = (string)serInfo.GetValue("PasswordSalt", true);
			this._fld__MobilePIN = (string)serInfo.GetValue("MobilePIN", false);
			this._org__MobilePIN = (string)serInfo.GetValue("MobilePIN", true);
			this._fld__Email = (string)serInfo.GetValue("Email", false);
			this._org__Email = (string)serInfo.GetValue("Email", true);
			this._fld__LoweredEmail = (string)serInfo.GetValue("LoweredEmail", false);
			this._org__LoweredEmail = (string)serInfo.GetValue("LoweredEmail", true);
			this._fld__PasswordQuestion = (string)serInfo.GetValue("PasswordQuestion", false);
			this._org__PasswordQuestion = (string)serInfo.GetValue("PasswordQuestion", true);
			this._fld__PasswordAnswer = (string)serInfo.GetValue("PasswordAnswer", false);
			this._org__PasswordAnswer = (string)serInfo.GetValue("PasswordAnswer", true);
			this._fld__IsApproved = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("IsApproved", false));
			this._org__IsApproved = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("IsApproved", true));
			this._fld__IsLockedOut = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("IsLockedOut", false));
			this._org__IsLockedOut = BooleanValueAttribute.ValueFromDS(serInfo.GetValue("IsLockedOut", true));
			this._fld__CreationDate = DateValueAttribute.ValueFromDS(serInfo.GetValue("CreationDate", false));
			this._org__CreationDate = DateValueAttribute.ValueFromDS(serInfo.GetValue("CreationDate", true));
			this._fld__LastLoginDate = DateValueAttribute.ValueFromDS(serInfo.GetValue("LastLoginDate", false));
			this._org__LastLoginDate = DateValueAttribute.ValueFromDS(serInfo.GetValue("LastLoginDate", true));
			this._fld__LastPasswordChangedDate = DateValueAttribute.ValueFromDS(serInfo.GetValue("LastPasswordChangedDate", false));
			this._org__LastPasswordChangedDate = DateValueAttribute.ValueFromDS(serInfo.GetValue("LastPasswordChangedDate", true));
			this._fld__LastLockoutDate = DateValueAttribute.ValueFromDS(serInfo.GetValue("LastLockoutDate", false));
			this._org__LastLockoutDate = DateValueAttribute.ValueFromDS(serInfo.GetValue("LastLockoutDate", true));
			this._fld__FailedPasswordAttemptCount = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("FailedPassAttemptCount", false));
			this._org__FailedPasswordAttemptCount = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("FailedPassAttemptCount", true));
			this._fld__FailedPasswordAttemptWindowStart = DateValueAttribute.ValueFromDS(serInfo.GetValue("FailedPassAttemptWndStart", false));
			this._org__FailedPasswordAttemptWindowStart = DateValueAttribute.ValueFromDS(serInfo.GetValue("FailedPassAttemptWndStart", true));
			this._fld__FailedPasswordAnswerAttemptCount = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("FailedPassAnsAttemptCount", false));
			this._org__FailedPasswordAnswerAttemptCount = IntegerValueAttribute.ValueFromDS(serInfo.GetValue("FailedPassAnsAttemptCount", true));
			this._fld__FailedPasswordAnswerAttemptWindowStart = DateValueAttribute.ValueFromDS(serInfo.GetValue("FailedPassAnsAttemptWndStart", false));
			this._org__FailedPasswordAnswerAttemptWindowStart = DateValueAttribute.ValueFromDS(serInfo.GetValue("FailedPassAnsAttemptWndStart", true));
			this._fld__Comment = (string)serInfo.GetValue("Comment", false);
			this._org__Comment = (string)serInfo.GetValue("Comment", true);
			// Replaces any earlier relation with a fresh one created with fLoaded false, which
			// nn_LoadedDSData then loads through Roles_static. The Profile link is dropped for the
			// same reason as Application.
			this._fld__Roles =new Relation__Roles(this, "User_lnk", false);
			this._fld__Profile.Unresolve();
		}

		/// <summary>
		/// Forwards to the virtual nn_LoadedDSData so a subclass can extend the second load step.
		/// </summary>
		void IOdbView.LoadedDSData(GroupLoader loader) { nn_LoadedDSData(loader); }

		/// <summary>
		/// Application and Profile are preloaded only when LoadedInGroup reports true for this
		/// loader, while the roles relation is always handed to the loader with this user's key.
		/// Roles_static is used so that reading the relation does not trigger DoAutoRefresh.
		/// </summary>
		protected virtual void nn_LoadedDSData(GroupLoader loader)
		{
		if (LinkToAttribute.LoadedInGroup(loader, null))
			LinkToAttribute.PreloadLink(Application);
		Roles_static.LoadRelation2(loader, new UsersInRole.FK__User_lnk(((IOdbClass)this).GetPrimaryKey()), null);
		if (LinkToAttribute.LoadedInGroup(loader, null))
			LinkToAttribute.PreloadLink(Profile);
		}
		/// <summary>
		/// SaveClass runs before the column values are written.
		/// </summary>
		void IOdbView.SaveDSData(OdbSerializationSave serInfo)
		{
			OdbClassHelper.SaveClass(this, serInfo);
			nn_SaveDSData(serInfo);
		}

		/// <summary>
		/// Writes every column as a current and original pair together with its CLR type. Column
		/// names must match nn_LoadDSData, including the shortened failed-attempt names. Booleans
		/// go through SaveAsBool and PasswordFormat as int. Links are saved only through their key
		/// columns, and Roles is not written at all.
		/// </summary>
		protected virtual void nn_SaveDSData(OdbSerializationSave serInfo)
		{
			serInfo.SetValue("UserId", this,
                GuidValueAttribute.ValueToDS(_fld__UserId),
                GuidValueAttribute.ValueToDS(_org__UserId), typeof(Guid));
			serInfo.SetValue("ApplicationId", this,
                GuidValueAttribute.ValueToDS(_fld__ApplicationId),
                GuidValueAttribute.ValueToDS(_org__ApplicationId), typeof(Guid));
			serInfo.SetValue("UserName", this,
                _fld__UserName,
                _org__UserName, typeof(string));
			serInfo.SetValue("LoweredUserName", this,
                _fld__LoweredUserName,
                _org__LoweredUserName, typeof(string));
			serInfo.SetValue("MobileAlias", this,
                _fld__MobileAlias,
                _org__MobileAlias, typeof(string));
			serInfo.SetValue("IsAnonymous", this,
                BooleanValueAttribute.SaveAsBool(_fld__IsAnonymous),
                BooleanValueAttribute.SaveAsBool(_org__IsAnonymous), typeof(bool));
			serInfo.SetValue("LastActivityDate", this,
                DateValueAttribute.ValueToDS(_fld__LastActivityDate),
                DateValueAttribute.ValueToDS(_org__LastActivityDate), typeof(DateTime));
			serInfo.SetValue("Password", this,
                _fld__Password,
                _org__Password, typeof(string));
			serInfo.SetValue("PasswordFormat", this,
                (int)_fld__PasswordFormat,
                (int)_org__PasswordFormat, typeof(int));
			serInfo.SetValue("PasswordSalt", this,
                _fld__PasswordSalt,
                _org__PasswordSalt, typeof(string));
			serInfo.SetValue("MobilePIN", this,
                _fld__MobilePIN,
                _org__MobilePIN, typeof(string));
			serInfo.SetValue("Email", this,
                _fld__Email,
                _org__Email, typeof(string));
			serInfo.SetValue("LoweredEmail", this,
                _fld__LoweredEmail,
                _org__LoweredEmail, typeof(string));
			serInfo.SetValue("PasswordQuestion", this,
                _fld__PasswordQuestion,
                _org__PasswordQuestion, typeof(string));
			serInfo.SetValue("PasswordAnswer", this,
                _fld__PasswordAnswer,
                _org__PasswordAnswer, typeof(string));
			serInfo.SetValue("IsApproved", this,
                BooleanValueAttribute.SaveAsBool(_fld__IsApproved),
                BooleanValueAttribute.SaveAsBool(_org__IsApproved), typeof(bool));
			serInfo.SetValue("IsLockedOut", this,
                BooleanValueAttribute.SaveAsBool(_fld__IsLockedOut),
                BooleanValueAttribute.SaveAsBool(_org__IsLockedOut), typeof(bool));
			serInfo.SetValue("CreationDate", this,
                DateValueAttribute.ValueToDS(_fld__CreationDate),
                DateValueAttribute.ValueToDS(_org__CreationDate), typeof(DateTime));
			serInfo.SetValue("LastLoginDate", this,
                DateValueAttribute.ValueToDS(_fld__LastLoginDate),
                DateValueAttribute.ValueToDS(_org__LastLoginDate), typeof(DateTime));
			serInfo.SetValue("LastPasswordChangedDate", this,
                DateValueAttribute.ValueToDS(_fld__LastPasswordChangedDate),
                DateValueAttribute.ValueToDS(_org__LastPasswordChangedDate), typeof(DateTime));
			serInfo.SetValue("LastLockoutDate", this,
                DateValueAttribute.ValueToDS(_fld__LastLockoutDate),
                DateValueAttribute.ValueToDS(_org__LastLockoutDate), typeof(DateTime));
			serInfo.SetValue("FailedPassAttemptCount", this,
                IntegerValueAttribute.ValueToDS(_fld__FailedPasswordAttemptCount),
                IntegerValueAttribute.ValueToDS(_org__FailedPasswordAttemptCount), typeof(int));
			serInfo.SetValue("FailedPassAttemptWndStart", this,
                DateValueAttribute.ValueToDS(_fld__FailedPasswordAttemptWindowStart),
                DateValueAttribute.ValueToDS(_org__FailedPasswordAttemptWindowStart), typeof(DateTime));
			serInfo.SetValue("FailedPassAnsAttemptCount", this,
                IntegerValueAttribute.ValueToDS(_fld__FailedPasswordAnswerAttemptCount),
                IntegerValueAttribute.ValueToDS(_org__FailedPasswordAnswerAttemptCount), typeof(int));
			serInfo.SetValue("FailedPassAnsAttemptWndStart", this,
                DateValueAttribute.ValueToDS(_fld__FailedPasswordAnswerAttemptWindowStart),
                DateValueAttribute.ValueToDS(_org__FailedPasswordAnswerAttemptWindowStart), typeof(DateTime));
			serInfo.SetValue("Comment", this,
                _fld__Comment,
                _org__Comment, typeof(string));
		}
		/// <summary>
		/// nn_committed runs first so the originals equal the values being created; an undo later
		/// in the transaction then returns to these values instead of older ones.
		/// </summary>
		public virtual void Create(Transaction tran, OdbDataProvider provider, ObDataCache cache)
		{
			nn_committed();
			OdbClassHelper.CreateClass(this, tran, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// Only the state is changed; field values stay as they are.
		/// </summary>
		void IOdbClass.Undelete() { OdbClassHelper.UndeleteClass(this, ref nn_state); }

		void IOdbView.Attach(OdbDataProvider provider, ObDataCache cache)
		{
			OdbClassHelper.AttachProvider(this, provider, cache, ref nn_state, ref nn_provider, ref nn_cache);
		}

		/// <summary>
		/// nn_DeleteObject runs before DeleteClass, so the role check sees the object before its
		/// state is changed.
		/// </summary>
		public virtual void Delete() 
		{ 
			nn_DeleteObject();
			OdbClassHelper.DeleteClass(this, ref nn_state); 
		}

		protected virtual void nn_DeleteObject()
		{
			// Reading Roles refreshes the relation first. CheckDelete then gets the User_lnk key
			// for this user and the link property name.
			Roles.CheckDelete(new UsersInRole.FK__User_lnk(((IOdbClass)this).GetPrimaryKey()), "User_lnk");
		}


		/// <summary>
		/// Generic class checks come first, then nn_verifyData's mandatory and length checks; an
		/// exception from either leaves BeginCommit.
		/// </summary>
		void IOdbClass.BeginCommit()
		{
			OdbClassHelper.VerifyClass(this);
			nn_verifyData();
		}

		/// <summary>
		/// Null is an error only for UserName, LoweredUserName, Password and PasswordSalt, which
		/// throw MandatoryException; the other strings may be null. Lengths follow the StringValue
		/// limits: a 251-character UserName throws LengthException("UserName", 250), while 250
		/// characters pass. Properties are read, not fields, so a subclass override is what gets
		/// checked.
		/// </summary>
		protected virtual void nn_verifyData()
		{
			if (UserName != null)
			{
				if (UserName.Length > 250)
					throw (new LengthException("UserName", 250));
			}
			else
				throw (new MandatoryException("UserName"));
			if (LoweredUserName != null)
			{
				if (LoweredUserName.Length > 250)
					throw (new LengthException("LoweredUserName", 250));
			}
			else
				throw (new MandatoryException("LoweredUserName"));
			if (MobileAlias != null)
			{
				if (MobileAlias.Length > 16)
					throw (new LengthException("MobileAlias", 16));
			}
			if (Password != null)
			{
				if (Password.Length > 128)
					throw (new LengthException("Password", 128));
			}
			else
				throw (new MandatoryException("Password"));
			if (PasswordSalt != null)
			{
				if (PasswordSalt.Length > 128)
					throw (new LengthException("PasswordSalt", 128));
			}
			else
				throw (new MandatoryException("PasswordSalt"));
			if (MobilePIN != null)
			{
				if (MobilePIN.Length > 16)
					throw (new LengthException("MobilePIN", 16));
			}
			if (Email != null)
			{
				if (Email.Length > 256)
					throw (new LengthException("Email", 256));
			}
			if (LoweredEmail != null)
			{
				if (LoweredEmail.Length > 256)
					throw (new LengthException("LoweredEmail", 256));
			}
			if (PasswordQuestion != null)
			{
				if (PasswordQuestion.Length > 256)
					throw (new LengthException("PasswordQuestion", 256));
			}
			if (PasswordAnswer != null)
			{
				if (PasswordAnswer.Length > 128)
					throw (new LengthException("PasswordAnswer", 128));
			}
		}

		/// <summary>
		/// Only records the transaction and state; no snapshot is taken here.
		/// </summary>
		void IOdbClass.Join(Transaction tran)
		{
			OdbClassHelper.JoinTransaction(this, tran, ref nn_transaction, ref nn_state);
		}

		/// <summary>
		/// After the helper leaves the transaction, undo restores the originals; otherwise the
		/// current values become the new originals. If the helper throws, neither step runs.
		/// </summary>
		void IOdbClass.Leave(Transaction tran, bool undo)
		{
			OdbClassHelper.LeaveTransaction(this, tran, undo, ref nn_transaction, ref nn_state);
			if (undo)
				nn_undo();
			else
				nn_committed();
		}

		/// <summary>
		/// Fields are written directly, so no assign checks and no PropertyChanged. Both links are
		/// unresolved because ApplicationId and UserId may have gone back to older values. The
		/// Roles relation is not touched.
		/// </summary>
		protected virtual void nn_undo()
		{
			_fld__UserId = _org__UserId;
			_fld__ApplicationId = _org__ApplicationId;
			_fld__Application.Unresolve();
			_fld__UserName = _org__UserName;
			_fld__LoweredUserName = _org__LoweredUserName;
			_fld__MobileAlias = _org__MobileAlias;
			_fld__IsAnonymous = _org__IsAnonymous;
			_fld__LastActivityDate = _org__LastActivityDate;
			_fld__Password = _org__Password;
			_fld__PasswordFormat = _org__PasswordFormat;
			_fld__PasswordSalt = _org__PasswordSalt;
			_fld__MobilePIN = _org__MobilePIN;
			_fld__Email = _org__Email;
			_fld__LoweredEmail = _org__LoweredEmail;
			_fld__PasswordQuestion = _org__PasswordQuestion;
			_fld__PasswordAnswer = _org__PasswordAnswer;
			_fld__IsApproved = _org__IsApproved;
			_fld__IsLockedOut = _org__IsLockedOut;
			_fld__CreationDate = _org__CreationDate;
			_fld__LastLoginDate = _org__LastLoginDate;
			_fld__LastPasswordChangedDate = _org__LastPasswordChangedDate;
			_fld__LastLockoutDate = _org__LastLockoutDate;
			_fld__FailedPasswordAttemptCount = _org__FailedPasswordAttemptCount;
			_fld__FailedPasswordAttemptWindowStart = _org__FailedPasswordAttemptWindowStart;
			_fld__FailedPasswordAnswerAttemptCount = _org__FailedPasswordAnswerAttemptCount;
			_fld__FailedPasswordAnswerAttemptWindowStart = _org__FailedPasswordAnswerAttemptWindowStart;
			_fld__Comment = _org__Comment;
			_fld__Profile.Unresolve();
		}

		/// <summary>
		/// Taken at Create and when a transaction is left without undo. Links and Roles have no
		/// _org__ copies, so they are not part of the snapshot.
		/// </summary>
		protected virtual void nn_committed()
		{
			_org__UserId = _fld__UserId;
			_org__ApplicationId = _fld__ApplicationId;
			_org__UserName = _fld__UserName;
			_org__LoweredUserName = _fld__LoweredUserName;
			_org__MobileAlias = _fld__MobileAlias;
			_org__IsAnonymous = _fld__IsAnonymous;
			_org__LastActivityDate = _fld__LastActivityDate;
			_org__Password = _fld__Password;
			_org__PasswordFormat = _fld__PasswordFormat;
			_org__PasswordSalt = _fld__PasswordSalt;
			_org__MobilePIN = _fld__MobilePIN;
			_org__Email = _fld__Email;
			_org__LoweredEmail = _fld__LoweredEmail;
			_org__PasswordQuestion = _fld__PasswordQuestion;
			_org__PasswordAnswer = _fld__PasswordAnswer;
			_org__IsApproved = _fld__IsApproved;
			_org__IsLockedOut = _fld__IsLockedOut;
			_org__CreationDate = _fld__CreationDate;
			_org__LastLoginDate = _fld__LastLoginDate;
			_org__LastPasswordChangedDate = _fld__LastPasswordChangedDate;
			_org__LastLockoutDate = _fld__LastLockoutDate;
			_org__FailedPasswordAttemptCount = _fld__FailedPasswordAttemptCount;
			_org__FailedPasswordAttemptWindowStart = _fld__FailedPasswordAttemptWindowStart;
			_org__FailedPasswordAnswerAttemptCount = _fld__FailedPasswordAnswerAttemptCount;
			_org__FailedPasswordAnswerAttemptWindowStart = _fld__FailedPasswordAnswerAttemptWindowStart;
			_org__Comment = _fld__Comment;
		}

		ObKey IOdbClass.GetForeignKey(int index) { return nn_GetForeignKey(index); }
		ObKey IOdbClass.GetForeignKey(Type keyType) { return nn_GetForeignKey(keyType); }

		/// <summary>
		/// Index 0 is the Application key and index 1 the Profile key; any other index returns
		/// null. An empty Guid gives a DBNull key, as in GetPrimaryKey.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(int index)
		{
			if (index == 0)
			{
				if (_fld__ApplicationId == Guid.Empty)
					return new FK__Application(((IOdbView)this).Provider, DBNull.Value);
				return new FK__Application(((IOdbView)this).Provider, _fld__ApplicationId);
			}
			if (index == 1)
			{
				if (_fld__UserId == Guid.Empty)
					return new FK__Profile(((IOdbView)this).Provider, DBNull.Value);
				return new FK__Profile(((IOdbView)this).Provider, _fld__UserId);
			}
			return null;
		}

		/// <summary>
		/// Same mapping as the index overload, chosen by exact key type; any other type, including
		/// a subtype, returns null.
		/// </summary>
		protected virtual ObKey nn_GetForeignKey(Type keyType)
		{
			if (keyType == typeof(FK__Application))
			{
				if (_fld__ApplicationId == Guid.Empty)
					return new FK__Application(((IOdbView)this).Provider, DBNull.Value);
				return new FK__Application(((IOdbView)this).Provider, _fld__ApplicationId);
			}
			if (keyType == typeof(FK__Profile))
			{
				if (_fld__UserId == Guid.Empty)
					return new FK__Profile(((IOdbView)this).Provider, DBNull.Value);
				return new FK__Profile(((IOdbView)this).Provider, _fld__UserId);
			}
			return null;
		}
		/// <summary>
		/// UserId is set first, so its setter's Profile bookkeeping runs before Application and
		/// UserName are set. Guid.Empty asks for a new Guid. A null app leaves ApplicationId empty.
		/// LoweredUserName and LoweredEmail are not set here; VerifyObject derives them later.
		/// </summary>
		public User(Application app, string username, Guid userId)
		{
			OdbClassHelper.ContructClass(this);
			if (userId != Guid.Empty)
			{
				this.UserId = userId;
			}
			else
			{
				this.UserId = Guid.NewGuid();
			}
			this.Application = app;
			this.UserName = username;
		}
		/// <summary>
		/// Reading Roles refreshes the relation, then each UsersInRole row's Role_lnk gives its
		/// RoleName. A user with no role rows gets an empty array.
		/// </summary>
		public string[] GetRoles()
		{
			System.Collections.ArrayList roles = new System.Collections.ArrayList();
			foreach (UsersInRole roleUser in this.Roles)
			{
				roles.Add(roleUser.Role_lnk.RoleName);
			}
			return (string[])roles.ToArray(typeof(string));
		}

		/// <summary>
		/// Creates only the UsersInRole row, in the given transaction and with the application's
		/// OdbProvider, so Application must be set.
		/// </summary>
		public void AddRole(Role role, Transaction trans)
		{
			UsersInRole roleUser = new UsersInRole();
			roleUser.UserId = this.UserId;
			roleUser.RoleId = role.RoleId;
			trans.Create(roleUser, this.Application.OdbProvider);
		}

		/// <summary>
		/// Sets the three password columns through their setters, so each one goes through
		/// CheckAssign and raises PropertyChanged. The values are stored as given; nothing here
		/// transforms them.
		/// </summary>
		internal void SetPassword(string password, string passwordSalt, System.Web.Security.MembershipPasswordFormat passwordFormat)
		{
			this.Password = password;
			this.PasswordSalt = passwordSalt;
			this.PasswordFormat = passwordFormat;
			// LastPasswordChangedDate is stamped only when the user is not in the Created state. A
			// new user keeps whatever date it already has. The stamp is in UTC, as CreationDate is.
			if (((IOdbClass)this).CurrentState != OdbObjectStates.Created)
			{
				this.LastPasswordChangedDate = DateTime.UtcNow;
			}
		}

		/// <summary>
		/// Both are stored as given; at commit PasswordQuestion may hold at most 256 characters and
		/// PasswordAnswer at most 128.
		/// </summary>
		internal void SetPasswordQuestion(string passwordQuestion, string passwordAnswer)
		{
			this.PasswordQuestion = passwordQuestion;
			this.PasswordAnswer = passwordAnswer;
		}

		/// <summary>
		/// Dates are stored in UTC, since CreationDate and LastPasswordChangedDate are stamped with
		/// UtcNow, and are converted with ToLocalTime for MembershipUser. ToLocalTime treats a
		/// value of Kind Unspecified as UTC. UserId is passed as the provider user key, and no
		/// password column is passed.
		/// </summary>
		internal System.Web.Security.MembershipUser GetMembershipUser(string providerName)
		{
			return new System.Web.Security.MembershipUser(providerName,
				this.UserName, this.UserId, this.Email,
				this.PasswordQuestion, this.Comment, this.IsApproved,
				this.IsLockedOut, this.CreationDate.ToLocalTime(),
				this.LastLoginDate.ToLocalTime(), this.LastActivityDate.ToLocalTime(),
				this.LastPasswordChangedDate.ToLocalTime(), this.LastLockoutDate.ToLocalTime());
		}
		#region IOdbEventCreate Members

		/// <summary>
		/// IOdbEventCreate hook: stamps CreationDate with the current UTC time through the setter,
		/// replacing any date set before creation.
		/// </summary>
		public void CreateObject(OdbDataProvider provider)
		{
			this.CreationDate = DateTime.UtcNow;
		}

		#endregion
		#region IOdbEventVerify Members

		/// <summary>
		/// IOdbEventVerify hook with two branches. A deleted user removes its UsersInRole rows and
		/// its Profile in its own current transaction. Any other user has its lowercased columns
		/// rebuilt and its early dates clamped.
		/// </summary>
		public void VerifyObject()
		{
			IOdbClass thisObj = this;
			if (thisObj.CurrentState == OdbObjectStates.Deleted)
			{
				// Reading Roles refreshes the shared relation. Roles_static then returns that same
				// refreshed instance, which is copied into a List so the deletes run over a
				// snapshot, not over the live relation.
				if ((this.Roles as System.Collections.ICollection).Count > 0)
				{
					List<UsersInRole> roles = new List<UsersInRole>(this.Roles_static);
					foreach (UsersInRole role in roles)
					{
						thisObj.CurrentTransaction.Delete(role);
					}
				}
				// Profile is resolved from UserId, and a null result means there is nothing to
				// delete. The getter is read a second time for the Delete call.
				if (this.Profile != null)
				{
					thisObj.CurrentTransaction.Delete(this.Profile);
				}
			}
			else
			{
				this.LoweredUserName = this.UserName.ToLower();
				this.LoweredEmail = this.Email == null ? null : this.Email.ToLower();
				// Any date after DateTime.MinValue but before year 1753 is reset to
				// DateTime.MinValue before saving. MinValue itself is left alone, so an unset date
				// stays as it is. Example: 1700-01-01 becomes 0001-01-01, and 1753-01-01 is kept.
				// The same rule is repeated below for every date column.
				if (this.LastActivityDate.Year < 1753 && this.LastActivityDate > DateTime.MinValue)
				{
					this.LastActivityDate = DateTime.MinValue;
				}
				if (this.CreationDate.Year < 1753 && this.CreationDate > DateTime.MinValue)
				{
					this.CreationDate = DateTime.MinValue;
				}
				if (this.LastLoginDate.Year < 1753 && this.LastLoginDate > DateTime.MinValue)
				{
					this.LastLoginDate = DateTime.MinValue;
				}
				if (this.LastPasswordChangedDate.Year < 1753 && this.LastPasswordChangedDate > DateTime.MinValue)
				{
					this.LastPasswordChangedDate = DateTime.MinValue;
				}
				if (this.LastLockoutDate.Year < 1753 && this.LastLockoutDate > DateTime.MinValue)
				{
					this.LastLockoutDate = DateTime.MinValue;
				}
				if (this.FailedPasswordAttemptWindowStart.Year < 1753 && this.FailedPasswordAttemptWindowStart > DateTime.MinValue)
				{
					this.FailedPasswordAttemptWindowStart = DateTime.MinValue;
				}
				if (this.FailedPasswordAnswerAttemptWindowStart.Year < 1753 && this.FailedPasswordAnswerAttemptWindowStart > DateTime.MinValue)
				{
					this.FailedPasswordAnswerAttemptWindowStart = DateTime.MinValue;
				}
			}

		}

		#endregion
	}
}
