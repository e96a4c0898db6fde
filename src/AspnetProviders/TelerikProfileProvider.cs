/*
 * Stores ASP.NET profile data for users through an object-relational data layer. Initialize checks
 * the configuration, binds a data provider and upgrades the database, and the Application property
 * then resolves the application record for ApplicationName on first use. GetPropertyValues fills a
 * value for every requested property from the user's stored metadata rows. SetPropertyValues
 * writes one typed row per property, deleting rows whose value is default or null, and serializes
 * types that have no typed column into text. The static helpers convert values to and from string,
 * XML or binary form, and also build and parse a packed name/offset/length layout. The
 * inactive-profile queries throw NotImplementedException.
 */
namespace Telerik.DataAccess.AspnetProviders {
    using System;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.Collections;
    using System.Configuration.Provider;
    using System.Collections.Generic;
    using System.Web;
    using System.Web.Security;
    using System.Web.Profile;
    using System.Data.Common;
    using System.Text;

    using System.Xml;
    using System.Xml.Serialization;
    using System.ComponentModel;
    using System.ComponentModel.Design.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.Security;
    using System.Security.Cryptography;
    using System.Globalization;
    using System.Security.Permissions;
    using System.IO;

    using Nolics.ORMapper.Base;

    using Telerik.DataAccess;

    /// <summary>
    /// Profile provider that is configured by Initialize and must be initialized before any other
    /// member, because every data call goes through Application and odbProvider.
    /// </summary>
    public class TelerikProfileProvider : ProfileProvider {

        /// <summary>
        /// Cached application record. The ApplicationName setter sets it back to null so that the
        /// next read of Application loads the record for the new name.
        /// </summary>
        private Application _application = null;
        /// <summary>
        /// Data provider returned by NolicsHelper.SetConnection in Initialize. It is passed to
        /// Application.GetApplication, so Application cannot resolve anything before Initialize has
        /// run.
        /// </summary>
        OdbDataProvider odbProvider;

        #region Properties
        /// <summary>
        /// Looks up the application record once and then reuses it, so repeated provider calls
        /// share one record until ApplicationName changes.
        /// </summary>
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
        /// <summary>
        /// Application name taken from the applicationName setting, or the default from
        /// SecUtility.GetDefaultAppName when that setting is empty; Initialize limits it to 255
        /// characters.
        /// </summary>
        string _AppName;

        /// <summary>
        /// Runs in a fixed order: default description, base initialization, required
        /// connectionStringName, data layer set up with this assembly, connection binding,
        /// application name checks, rejection of leftover settings, and last the database upgrade,
        /// so the upgrade only happens after all settings have been accepted.
        /// </summary>
        public override void Initialize(string name, NameValueCollection config) {
            //
            // Initialize values from web.config.
            //

            if (name == null || name.Length < 1)
                name = "TelerikProfileProvider";

            // An empty or missing description is replaced with the resource text before
            // base.Initialize reads it.
            if (string.IsNullOrEmpty(config["description"])) {
                config.Remove("description");
                config.Add("description", Telerik.DataAccess.Resources.Messages.ProfileProviderForNolics);
            }

            // Initialize the abstract base class.
            base.Initialize(name, config);


            if (config == null)
                throw new ArgumentNullException("config");

            string connectionStringName = config["connectionStringName"];

            if (String.IsNullOrEmpty(connectionStringName))
                throw new
                    ProviderException(Telerik.DataAccess.Resources.Messages.ConnectionStringNameNotSpecified);

            // The data layer is set up with this provider's assembly before SetConnection, so the
            // connection is bound to an initialized layer.
            Nolics.ORMapper.Base.DataConnection.Initialize(false, this.GetType().Assembly);

            odbProvider = NolicsHelper.SetConnection(connectionStringName);

            _AppName = config["applicationName"];
            if (string.IsNullOrEmpty(_AppName))
                _AppName = SecUtility.GetDefaultAppName();

            // A name of 256 characters or more raises ProviderException; a name of exactly 255 is
            // accepted.
            if (_AppName.Length > 255) {
                throw new
                    ProviderException(string.Format(Telerik.DataAccess.Resources.Messages.ParameterTooLong, "applicationName", 255));
            }

            // The known keys are removed so that whatever is left in config counts as
            // unrecognized.
            config.Remove("connectionStringName");
            config.Remove("applicationName");
            config.Remove("description");

            // Only the first leftover key is named in the exception, even when several unknown
            // attributes are present.
            if (config.Count > 0) {
                string attribUnrecognized = config.GetKey(0);
                if (!String.IsNullOrEmpty(attribUnrecognized))
                    throw new ProviderException(String.Format(Telerik.DataAccess.Resources.Messages.ProviderUnrecognizedAttribute, attribUnrecognized));
            }
            NolicsHelper.UpgradeDatabase(odbProvider);
        }
        #endregion

        #region ProfileProvider overriden methods
        /// <summary>
        /// Deletes the profiles of the named users inside one transaction that is committed once at
        /// the end. Names with no user, or users with no profile, are skipped and not counted: for
        /// ["a","b"] where only "a" has a profile the result is 1. An exception is rethrown
        /// unchanged before Commit is reached.
        /// </summary>
        public override int DeleteProfiles(string[] usernames) {
            int deleteCount = 0;

            Transaction tr = new Transaction();
            try {
                foreach (string s in usernames) {
                    User u = Application.GetUserByName(s);
                    if (u != null && u.Profile != null) {
                        // The profile joins the transaction before Delete so that the delete is
                        // part of the single commit.
                        tr.Join(u.Profile);
                        u.Profile.Delete();
                        deleteCount++;
                    }
                }
                tr.Commit();
            } catch {
                throw;
            }

            return deleteCount;
        }

        /// <summary>
        /// Same as the username overload, except each name comes from ProfileInfo.UserName; only
        /// the user name of each entry is used.
        /// </summary>
        public override int DeleteProfiles(ProfileInfoCollection profiles) {
            int deleteCount = 0;

            Transaction tr = new Transaction();
            try {
                foreach (ProfileInfo p in profiles) {
                    User u = Application.GetUserByName(p.UserName);
                    if (u != null && u.Profile != null) {
                        tr.Join(u.Profile);
                        u.Profile.Delete();
                        deleteCount++;
                    }
                }
                tr.Commit();
            } catch {
                throw;
            }

            return deleteCount;
        }

        /// <summary>
        /// Paging and name matching are left to Application.FindProfilesByUserName, which also sets
        /// totalRecords. Each returned Profile becomes a ProfileInfo built from its linked user and
        /// its last update date.
        /// </summary>
        public override ProfileInfoCollection
            FindProfilesByUserName(ProfileAuthenticationOption authenticationOption,
                               string usernameToMatch,
                               int pageIndex,
                               int pageSize,
                               out int totalRecords) {
            ProfileInfoCollection infoCollection = new ProfileInfoCollection();

            IList<Profile> profiles = Application.FindProfilesByUserName(authenticationOption, usernameToMatch, pageIndex, pageSize, out totalRecords);
            foreach (Profile profile in profiles) {
                // The reported size is the length of PropertyNames plus the length of
                // PropertyValuesString, with a null part counting as 0; for example lengths 12 and
                // 30 give 42.
                int size = profile.PropertyNames == null ? 0 : profile.PropertyNames.Length;
                size += profile.PropertyValuesString == null ? 0 : profile.PropertyValuesString.Length;
                infoCollection.Add(new ProfileInfo(profile.User_lnk.UserName, profile.User_lnk.IsAnonymous, profile.User_lnk.LastActivityDate, profile.LastUpdatedDate, size));
            }
            return infoCollection;
        }

        /// <summary>
        /// Checks the paging arguments before any data access, then maps the returned profiles to
        /// ProfileInfo in the same way as FindProfilesByUserName.
        /// </summary>
        public override ProfileInfoCollection
            GetAllProfiles(ProfileAuthenticationOption authenticationOption,
                           int pageIndex,
                           int pageSize,
                           out int totalRecords) {
            if (pageIndex < 0)
                throw new ArgumentException(Telerik.DataAccess.Resources.Messages.PageIndexMustBeNonNegative, "pageIndex");
            if (pageSize < 1)
                throw new ArgumentException(Telerik.DataAccess.Resources.Messages.PageSizeMustBePositive, "pageSize");

            // The index of the last record on the page is computed in long so the product cannot
            // overflow: pageIndex 2 with pageSize 10 gives 29, and any result above Int32.MaxValue
            // is rejected.
            long upperBound = (long)pageIndex * pageSize + pageSize - 1;
            if (upperBound > Int32.MaxValue)
                throw new ArgumentException(Telerik.DataAccess.Resources.Messages.PageIndexByPageSizeTooLarge);

            ProfileInfoCollection infoCollection = new ProfileInfoCollection();

            IList<Profile> profiles = Application.GetAllProfiles(authenticationOption, pageIndex, pageSize, out totalRecords);
            foreach (Profile profile in profiles) {
                int size = profile.PropertyNames == null ? 0 : profile.PropertyNames.Length;
                size += profile.PropertyValuesString == null ? 0 : profile.PropertyValuesString.Length;
                infoCollection.Add(new ProfileInfo(profile.User_lnk.UserName, profile.User_lnk.IsAnonymous, profile.User_lnk.LastActivityDate, profile.LastUpdatedDate, size));
            }
            return infoCollection;
        }

        /// <summary>
        /// Returns one SettingsPropertyValue for every requested property. Values come from the
        /// user's metadata rows when a user and profile exist; otherwise each entry keeps the
        /// default behaviour of SettingsPropertyValue.
        /// </summary>
        public override SettingsPropertyValueCollection
            GetPropertyValues(SettingsContext context,
                              SettingsPropertyCollection properties) {

            SettingsPropertyValueCollection svc = new SettingsPropertyValueCollection();

            // No properties requested means nothing to load, and the empty collection is returned
            // without touching the database.
            if (properties.Count < 1) return svc;

            string username = (string)context["UserName"];

            foreach (SettingsProperty prop in properties) {
                // ProviderSpecific is changed on the SettingsProperty itself, to String for
                // primitives and string and to Xml for everything else, so later serialization of
                // the same property uses the same form.
                if (prop.SerializeAs == SettingsSerializeAs.ProviderSpecific) {
                    if (prop.PropertyType.IsPrimitive || prop.PropertyType == typeof(string))
                        prop.SerializeAs = SettingsSerializeAs.String;
                    else
                        prop.SerializeAs = SettingsSerializeAs.Xml;
                }
                // An entry is added for every property before any row is read, so properties
                // without a stored row are still present in the result.
                svc.Add(new SettingsPropertyValue(prop));
            }

            // With an empty user name, an unknown user or no profile, only the unloaded entries
            // are returned.
            if (!String.IsNullOrEmpty(username)) {
                User user = Application.GetUserByName(username);
                if (user != null) {
                    Profile userProfile = user.Profile;
                    if (userProfile != null) {
                        try {
                            // Reading counts as activity: the user joins the transaction so that
                            // LastActivityDate is updated and committed.
                            Transaction tr = new Transaction();
                            tr.Join(user);

                            user.LastActivityDate = DateTime.UtcNow;
                            for (int i = 0; i < userProfile.MetaData.Count; i++) {
                                UserMetaInfo metaInfo = userProfile.MetaData_static[i];
                                // Rows whose PropertyName is not in the requested collection give
                                // a null lookup and are ignored.
                                SettingsPropertyValue p = svc[metaInfo.PropertyName];
                                if (p != null)
                                    p.PropertyValue = metaInfo.ValueType == MetaValueTypes.Text && p.Property.PropertyType != typeof(string)
                                        ? Deserialize(p, metaInfo.Text)
                                        : metaInfo.Value;
                            }
                            // Any exception in this block is caught and ignored, so the collection
                            // is still returned with whatever values were assigned before the
                            // failure.
                            tr.Commit();
                        } catch {
                        }
                    }
                }
            }

            return svc;
        }

        /// <summary>
        /// Saves the values for the user named in context: one row per property with a typed value,
        /// rows removed for default or null values, all committed in a single transaction together
        /// with the activity and update dates.
        /// </summary>
        public override void
            SetPropertyValues(SettingsContext context,
                              SettingsPropertyValueCollection properties) {
            string username = (string)context["UserName"];
            // The context must hold a bool under IsAuthenticated, since the cast does not accept a
            // missing value.
            bool userIsAuthenticated = (bool)context["IsAuthenticated"];

            // An empty user name or an empty collection saves nothing. An unknown user also saves
            // nothing, because no user is created here.
            if (username == null || username.Length < 1 || properties.Count < 1)
                return;

            User user = Application.GetUserByName(username);
            if (user == null)
                return;

            // Early check to see if the context allows properties can be serialized
            // For non-authenticated, only properties with AllowAnonymous=true can be serialized
            Transaction tr = new Transaction();

            // Pre-scan: saving goes ahead only if at least one dirty property may be written by
            // this caller. For an anonymous caller whose only dirty property has AllowAnonymous
            // false, the method returns before joining anything.
            bool safeToSave = false;
            foreach (SettingsPropertyValue prop in properties) {
                if (prop.IsDirty) {
                    if (!userIsAuthenticated) {
                        bool allowAnonymous = (bool)prop.Property.Attributes["AllowAnonymous"];
                        if (!allowAnonymous)
                            continue;
                    }
                    safeToSave = true;
                    break;
                }
            }
            if (!safeToSave) return;

            try {
                // One timestamp is used for both LastActivityDate and LastUpdatedDate so the two
                // stay equal for this save.
                DateTime now = DateTime.UtcNow;
                tr.Join(user);
                user.LastActivityDate = now;

                bool metaDataExists = false;

                Profile userProfile = user.Profile;
                // A user without a profile gets a new Profile keyed by UserId. metaDataExists
                // stays false, so no existing rows are searched.
                if (userProfile == null) {
                    userProfile = new Profile(user.UserId);

                    tr.Create(userProfile);

                } else {
                    tr.Join(userProfile);

                    // Existing rows are searched only when the profile already has metadata.
                    metaDataExists = userProfile.MetaData.Count > 0;
                }

                userProfile.LastUpdatedDate = now;

                // Every property is visited, not only dirty ones, and anonymous callers again skip
                // properties without AllowAnonymous.
                foreach (SettingsPropertyValue prop in properties) {
                    if (!userIsAuthenticated) {
                        bool allowAnonymous = (bool)prop.Property.Attributes["AllowAnonymous"];
                        if (!allowAnonymous)
                            continue;
                    }

                    UserMetaInfo metaInfo = null;

                    if (metaDataExists)
                        foreach (UserMetaInfo metaInfo1 in userProfile.MetaData_static) {
                            // Names are matched ignoring case, so a row stored as "nick" is reused
                            // for a property named "Nick".
                            if (metaInfo1.PropertyName.Equals(prop.Name, StringComparison.OrdinalIgnoreCase)) {
                                metaInfo = metaInfo1;
                                tr.Join(metaInfo);
                                break;
                            }
                        }

                    // A property that is unchanged and still on its default has its row deleted,
                    // so the next load falls back to the default.
                    if (!prop.IsDirty && prop.UsingDefaultValue) {
                        // User value is same as default value, why store it in database?
                        // I assume this means the value may have been modified during the
                        // HttpRequest and thus is different from the default even though user
                        // did not explicitly set a user value.

                        // same goes for properties we failed to serialize - we failed to set the value,
                        // so we can use the default
                        if (metaInfo != null)
                            metaInfo.Delete();
                        continue;
                    }
                    else if (prop.Deserialized && prop.PropertyValue == null) {
                        if (metaInfo != null)
                            metaInfo.Delete();

                        continue;
                    }

                    // Can now convert the properties into the correct data type to
                    // preserve datatype and be able to present different datatypes 
                    // optimized via asp.net

                    MetaValueTypes valueType = MetaValueTypes.Text;
                    object providerValue = null;
                    // Attempte to convert all CLR types into compatible DB types
                    if (prop.Property.PropertyType == typeof(string)) {
                        valueType = MetaValueTypes.Text;
                        // An empty string is stored as no value: providerValue becomes null and
                        // the row is deleted below.
                        providerValue = String.IsNullOrEmpty((string)prop.PropertyValue) ? null : prop.PropertyValue;
                    } else if (prop.Property.PropertyType == typeof(int)) {
                        // int, bool, double and DateTime values are stored as they are, under
                        // their own value kind; any other non-string type stays Text and is
                        // serialized through ConvertObjectToString.
                        valueType = MetaValueTypes.Integer;
                        providerValue = prop.PropertyValue;
                    } else if (prop.Property.PropertyType == typeof(bool)) {
                        valueType = MetaValueTypes.Boolean;
                        providerValue = prop.PropertyValue;
                    } else if (prop.Property.PropertyType == typeof(double)) {
                        valueType = MetaValueTypes.FloatingPoint;
                        providerValue = prop.PropertyValue;
                    } else if (prop.Property.PropertyType == typeof(DateTime)) {
                        valueType = MetaValueTypes.DateTime;
                        providerValue = prop.PropertyValue;
                    } else {
                        // No matches found yet, must serialize the data
                        // Places that type cannot be serialized:
                        // WebServices (XML messages)
                        // HttpContext.Profile (Offline from HttpContext)
                        // No good solution to serialize binary, do so as last resort.	

                        providerValue = ConvertObjectToString(prop.PropertyValue, prop.Property.PropertyType, prop.Property.SerializeAs, prop.Property.ThrowOnErrorSerializing);
                    }

                    // Null here covers empty strings and any value ConvertObjectToString could not
                    // serialize when ThrowOnErrorSerializing is false; in every case the stored
                    // row is removed.
                    if (providerValue == null) {
                        // Value does not exist in database and should be null
                        if (metaInfo != null)
                            metaInfo.Delete();

                        continue;
                    }

                    // most of the time it exists, which is why we check 
                    if (metaInfo == null) {
                        // A new row gets the profile's UserId, the property name and the value
                        // kind, and is created inside the same transaction.
                        metaInfo = new UserMetaInfo();
                        metaInfo.UserId = userProfile.UserId;
                        metaInfo.PropertyName = prop.Name;
                        metaInfo.ValueType = valueType;
                        tr.Create(metaInfo);
                    }

                    // The kind is set again for rows that already exist, so a property whose type
                    // changed overwrites the previous kind together with the value.
                    metaInfo.ValueType = valueType;
                    metaInfo.Value = providerValue;
                }

                // User, profile and all row changes are committed together.
                tr.Commit();
            } catch (Exception ex) {
                throw ex;
            }
        }

        /// <summary>
        /// Reads the packed layout: names holds groups of four entries (property name, "S" or "B",
        /// start offset, length), values holds the string data and buf the binary data. For names
        /// ["Age","S","0","2","Nick","S","2","3"] and values "42Bob", Age is read from "42" and
        /// Nick from "Bob". Null inputs do nothing; any exception stops parsing and leaves the
        /// remaining properties as they were.
        /// </summary>
        private static void ParseDataFromDB(string[] names,
                                            string values,
                                            byte[] buf,
                                            SettingsPropertyValueCollection properties) {
            if (names == null || values == null || buf == null || properties == null)
                return;

            try {
                // Integer division drops a trailing group with fewer than four entries.
                for (int iter = 0; iter < names.Length / 4; iter++) {
                    string name = names[iter * 4];
                    SettingsPropertyValue pp = properties[name];

                    if (pp != null) {
                        int startPos = Int32.Parse(names[iter * 4 + 2], CultureInfo.InvariantCulture);
                        int length = Int32.Parse(names[iter * 4 + 3], CultureInfo.InvariantCulture);

                        // A length of -1 marks a stored null; it is applied only to reference
                        // types, and value-type properties keep their current value.
                        if (length == -1 && !pp.Property.PropertyType.IsValueType) {
                            pp.PropertyValue = null;
                            pp.IsDirty = false;
                            pp.Deserialized = true;
                        }

                        // The slice is used only when it lies inside values; otherwise the
                        // property is left as it was.
                        if (names[iter * 4 + 1] == "S" && startPos >= 0 && length > 0 && values.Length >= startPos + length) {
                            pp.PropertyValue = Deserialize(pp, values.Substring(startPos, length));
                        }

                        // Binary slices are copied into their own array before BinaryFormatter
                        // deserialization in Deserialize.
                        if (names[iter * 4 + 1] == "B" && startPos >= 0 && length > 0 && buf.Length >= startPos + length) {
                            byte[] dest = new byte[length];
                            Buffer.BlockCopy(buf, startPos, dest, 0, length);
                            pp.PropertyValue = Deserialize(pp, dest);
                        }
                    }
                }
            } catch {
            }
        }

        /// <summary>
        /// Builds the packed layout read by ParseDataFromDB. Each saved property adds
        /// "Name:S|B:start:length:" to allNames, string data is appended to allValues and binary
        /// data is written to buf. For Nick="Bob" and Age=42 saved as strings the result is
        /// "Nick:S:0:3:Age:S:3:2:" and "Bob42". When nothing may be saved, the ref arguments are
        /// left unchanged.
        /// </summary>
        private static void PrepareDataForSaving(ref string allNames,
                                                ref string allValues,
                                                ref byte[] buf,
                                                bool binarySupported,
                                                SettingsPropertyValueCollection properties,
                                                bool userIsAuthenticated) {
            StringBuilder names = new StringBuilder();
            StringBuilder values = new StringBuilder();
            MemoryStream ms = binarySupported ? new MemoryStream() : null;
            try {
                // Early check to see if the context allows properties can be serialized
                // For non-authenticated, only properties with AllowAnonymous=true can be serialized
                bool safeToSave = false;
                foreach (SettingsPropertyValue pp in properties) {
                    if (pp.IsDirty) {
                        if (!userIsAuthenticated) {
                            bool allowAnonymous = (bool)pp.Property.Attributes["AllowAnonymous"];
                            if (!allowAnonymous)
                                continue;
                        }
                        safeToSave = true;
                        break;
                    }
                }
                if (!safeToSave)
                    return;

                foreach (SettingsPropertyValue pp in properties) {
                    if (!userIsAuthenticated) {
                        bool allowAnonymous = (bool)pp.Property.Attributes["AllowAnonymous"];
                        if (!allowAnonymous)
                            continue;
                    }

                    // A value is written when it is dirty or no longer on its default, since it
                    // may have changed during the request without being marked dirty.
                    if (pp.IsDirty || !pp.UsingDefaultValue) {
                        // UsingDefaultValue might be false because the value has been modified during the
                        // current request - we should serialize it, so that when it's de-serialized during the next
                        // request it's up to date. Otherwise the property for example might use it's default value in the
                        // start of the request, assign that value to a form field, change the value during the request, but never persist it.

                        // Need to serialize
                        int len = 0, startPos = 0;

                        string propValueString = null;
                        byte[] propValueBinary = null;

                        // Null values are written with length -1; because propValueString stays
                        // null their entry is tagged "B" with start 0.
                        if (pp.Deserialized && pp.PropertyValue == null) {
                            len = -1;
                        } else {
                            object convValue = SerializePropertyValue(pp);

                            if (convValue == null) {
                                len = -1;
                            } else {
                                // Without binary support, byte arrays are stored as Base64 text in
                                // the string section.
                                if (!(convValue is String) && !binarySupported)
                                    convValue = Convert.ToBase64String((byte[])convValue);

                                if (convValue is String) {
                                    propValueString = (string)convValue;
                                    len = propValueString.Length;
                                    // The start offset is the current length of the concatenated
                                    // values, taken before the append, so each offset points into
                                    // the final string.
                                    startPos = values.Length;
                                } else {
                                    propValueBinary = (byte[])convValue;
                                    startPos = (int)ms.Position;
                                    ms.Write(propValueBinary, 0, propValueBinary.Length);
                                    // The stream position is set to just past this value so the
                                    // next value starts where this one ends.
                                    ms.Position = startPos + propValueBinary.Length;
                                    len = propValueBinary.Length;
                                }
                            }
                        }

                        names.Append(pp.Name + ":" + (propValueString != null ? "S" : "B") + ":" + startPos.ToString(CultureInfo.InvariantCulture) + ":" + len.ToString(CultureInfo.InvariantCulture) + ":");

                        if (propValueString != null)
                            values.Append(propValueString);
                    }
                }

                // buf is replaced only when binary is supported; otherwise the caller's array is
                // kept.
                if (binarySupported)
                    buf = ms.ToArray();
            } catch {
                throw;
            } finally {
                if (ms != null)
                    ms.Close();
            }

            allNames = names.ToString();
            allValues = values.ToString();
        }

        /// <summary>
        /// Turns a value into text according to serializeAs. String needs a TypeConverter that
        /// converts both to and from string, Binary is BinaryFormatter output in Base64, and Xml is
        /// XmlSerializer output. Any failure, including the ArgumentException for a type that
        /// cannot be converted, returns null unless throwOnError is true.
        /// </summary>
        private static string
            ConvertObjectToString(
                                  object propValue,
                                  Type type,
                                  SettingsSerializeAs serializeAs,
                                  bool throwOnError) {
            // By default we assume we can always serialize as string, but if we are initializing
            // profile to store itself lets check whether we can actually do that.
            if (serializeAs == SettingsSerializeAs.ProviderSpecific) {
                // ProviderSpecific is resolved the same way as in GetPropertyValues: string and
                // primitives become String, everything else Xml.
                if (type == typeof(string) || type.IsPrimitive)
                    serializeAs = SettingsSerializeAs.String;
                else
                    serializeAs = SettingsSerializeAs.Xml;
            }

            try {
                switch (serializeAs) {
                case SettingsSerializeAs.String:
                    TypeConverter conv = TypeDescriptor.GetConverter(type);
                    if (conv != null && conv.CanConvertTo(typeof(string)) && conv.CanConvertFrom(typeof(string)))
                        return conv.ConvertToString(propValue);
                    throw new ArgumentException("Unable to convert type " + type.ToString() + " to string", "type");
                case SettingsSerializeAs.Binary:
                    MemoryStream ms = new MemoryStream();
                    try {
                        BinaryFormatter f = new BinaryFormatter();
                        f.Serialize(ms, propValue);

                        byte[] binData = ms.ToArray();
                        return Convert.ToBase64String(binData);
                    } finally {
                        ms.Close();
                    }
                case SettingsSerializeAs.Xml:
                    XmlSerializer ser = new XmlSerializer(type);
                    StringWriter sw = new StringWriter(CultureInfo.InvariantCulture);
                    ser.Serialize(sw, propValue);
                    return sw.ToString();
                }
            } catch (Exception) {
                if (throwOnError)
                    throw;
            }

            return null;
        }

        /// <summary>
        /// Unlike ConvertObjectToString, the Binary form returns the raw byte array; other forms
        /// return text. A null value returns null without serializing.
        /// </summary>
        private static object SerializePropertyValue(SettingsPropertyValue prop) {

            object propValue = prop.PropertyValue;
            if (propValue == null)
                return null;

            if (prop.Property.SerializeAs != SettingsSerializeAs.Binary) {
                return ConvertObjectToString(propValue, prop.Property.PropertyType, prop.Property.SerializeAs, prop.Property.ThrowOnErrorSerializing);
            }

            MemoryStream ms = new MemoryStream();

            try {
                // serialize the value into a binary array
                BinaryFormatter f = new BinaryFormatter();
                f.Serialize(ms, propValue);
                return ms.ToArray();
            } finally {
                ms.Close();
            }
        }

        /// <summary>
        /// Gives back a typed value, falling back in three steps. First the stored string or byte
        /// array is converted, with errors ignored and wrongly typed results dropped. Then the
        /// property's DefaultValue is used, parsed if it is a string. Last, string properties get
        /// "" and other types a parameterless-constructor instance when one can be created.
        /// </summary>
        private static object Deserialize(SettingsPropertyValue prop, object obj) {
            object propValue = null;
            if (obj != null) {
                try {
                    if (obj is string)
                        propValue = GetObjectFromString(prop.Property.PropertyType, prop.Property.SerializeAs, (string)obj);
                    else {
                        MemoryStream ms = new MemoryStream((byte[])obj);
                        try {
                            BinaryFormatter f = new BinaryFormatter();
                            propValue = f.Deserialize(ms);
                        } finally {
                            ms.Close();
                        }
                    }
                } catch {
                }

                // A result that cannot be assigned to the property type is discarded, which leads
                // to the default handling below.
                if (propValue != null && !prop.Property.PropertyType.IsAssignableFrom(propValue.GetType()))
                    propValue = null;
            }

            if (propValue == null) {
                // A missing default or the "[null]" text gives the type's zero value for value
                // types, for example 0 for int, and null for reference types.
                if (prop.Property.DefaultValue == null || prop.Property.DefaultValue.ToString() == "[null]") {
                    if (prop.Property.PropertyType.IsValueType)
                        return Activator.CreateInstance(prop.Property.PropertyType);

                    return null;
                }

                if (!(prop.Property.DefaultValue is string))
                    propValue = prop.Property.DefaultValue;
                else {
                    try {
                        propValue = GetObjectFromString(prop.Property.PropertyType, prop.Property.SerializeAs, (string)prop.Property.DefaultValue);
                    } catch (Exception e) {
                        // A string default that cannot be parsed raises ArgumentException naming
                        // the property.
                        throw new ArgumentException(string.Format(Telerik.DataAccess.Resources.Messages.CouldNotCreateFromDefaultValueForProperty, prop.Property.Name), e.Message);
                    }
                }
                // A default whose type does not match the property also raises ArgumentException.
                if (propValue != null && !prop.Property.PropertyType.IsAssignableFrom(propValue.GetType()))
                    throw new ArgumentException(string.Format(Telerik.DataAccess.Resources.Messages.CouldNotCreateFromDefaultValueForProperty, prop.Property.Name));
            }

            // Reached for a reference type whose default parsed to null; construction errors are
            // ignored, so the result can still be null.
            if (propValue == null) {
                if (prop.Property.PropertyType == typeof(string))
                    propValue = "";
                else
                    try {
                        propValue = Activator.CreateInstance(prop.Property.PropertyType);
                    } catch { }
            }

            return propValue;
        }

        /// <summary>
        /// Converts text back to an object. For string properties, empty text or the String form
        /// returns the text itself. Other empty text returns null. Binary decodes Base64 and runs
        /// BinaryFormatter, Xml uses XmlSerializer for the type, and String uses a two-way
        /// TypeConverter. Any other serializeAs value returns null.
        /// </summary>
        private static object
            GetObjectFromString(Type type,
                                SettingsSerializeAs serializeAs,
                                string attValue) {
            // special case for string
            if (type == typeof(string) && (attValue == null || attValue.Length < 1 || serializeAs == SettingsSerializeAs.String))
                return attValue;

            if (attValue == null || attValue.Length < 1)
                return null;

            switch (serializeAs) {
            case SettingsSerializeAs.Binary:
                byte[] bytes = Convert.FromBase64String(attValue);

                MemoryStream ms = null;
                object propValue;
                try {
                    ms = new MemoryStream(bytes);
                    BinaryFormatter f = new BinaryFormatter();
                    propValue = f.Deserialize(ms);
                } finally {
                    if (ms != null)
                        ms.Close();
                }

                return propValue;
            case SettingsSerializeAs.Xml:
                StringReader sr = new StringReader(attValue);
                XmlSerializer ser = new XmlSerializer(type);
                return ser.Deserialize(sr);
            case SettingsSerializeAs.String:
                TypeConverter conv = TypeDescriptor.GetConverter(type);
                if (conv != null && conv.CanConvertTo(typeof(string)) && conv.CanConvertFrom(typeof(string)))
                    return conv.ConvertFromString(attValue);
                throw new ArgumentException("Unable to convert type: " + type.ToString() + " from string", "type");
            }

            return null;
        }
        #endregion

        #region Not implemented methods

        /// <summary>
        /// The inactive-profile members are not supported, and calling any of them throws
        /// NotImplementedException.
        /// </summary>
        public override ProfileInfoCollection GetAllInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate, int pageIndex, int pageSize, out int totalRecords) {
            throw new NotImplementedException(Telerik.DataAccess.Resources.Messages.MethodNotImplemented);
        }

        public override ProfileInfoCollection FindInactiveProfilesByUserName(ProfileAuthenticationOption authenticationOption, string usernameToMatch, DateTime userInactiveSinceDate, int pageIndex, int pageSize, out int totalRecords) {
            throw new NotImplementedException(Telerik.DataAccess.Resources.Messages.MethodNotImplemented);
        }

        public override int GetNumberOfInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate) {
            throw new NotImplementedException(Telerik.DataAccess.Resources.Messages.MethodNotImplemented);
        }

        public override int DeleteInactiveProfiles(ProfileAuthenticationOption authenticationOption, DateTime userInactiveSinceDate) {
            throw new NotImplementedException(Telerik.DataAccess.Resources.Messages.MethodNotImplemented);
        }

        /// <summary>
        /// The cached application is cleared only when the name actually changes, so setting the
        /// same name keeps the loaded record.
        /// </summary>
        public override string ApplicationName {
            get {
                return _AppName;
            }

            set {
                if (_AppName != value) {
                    _AppName = value;
                    _application = null;
                }
            }
        }

        #endregion
    }//class

}
