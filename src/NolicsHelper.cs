/*
 * Opens data providers described by named ConnectionSettings entries, tests a driver and
 * connection string without throwing, finds a WebTransaction in a control tree, and upgrades the
 * database schema when the stored version differs from the assembly's. It also reads and writes
 * multi-culture strings of the form startLang, culture name, startText, text, endText, repeated
 * once per culture. One lock guards both filling the driver-constructor cache and the schema
 * upgrade.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Web.UI;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.DataProviders;
using Nolics.ORMapper.Support;
using Nolics.ORMapper.WebBinding;
using Telerik.DataAccess.Private;
using Telerik.DataAccess.Configuration;
using Telerik.DataAccess.Resources;

namespace Telerik.DataAccess
{
	/// <summary>
	/// The Nolics helper class
	/// </summary>
	public static class NolicsHelper
	{
		/// <summary>
		/// Shared by SetConnection when it fills the cache and by UpgradeDatabase, so those two
		/// steps never run at the same time.
		/// </summary>
		private static readonly object _lock = new object();
		/// <summary>
		/// Caches driver constructors by "ASSEMBLY:DRIVER" in upper case, so reflection runs once
		/// for each driver. It is read outside the lock, so it is a concurrent dictionary.
		/// </summary>
		private static readonly ConcurrentDictionary<string, ConstructorInfo> _constructors = new ConcurrentDictionary<string, ConstructorInfo>();
		/// <summary>
		/// These three markers frame each entry of a localized string: startLang comes before the
		/// culture name, and startText and endText enclose that culture's text.
		/// </summary>
		private const char startLang = (char)1;
		private const char startText = (char)2;
		private const char endText = (char)3;

		/// <summary>
		/// Recursively searches the <paramref name="control"/>'s children for <see cref="WebTransaction"/> instance.
		/// </summary>
		/// <param name="control">The control to search in.</param>
		/// <returns>The instance of the webTransaction found. null if not found</returns>
		public static WebTransaction FindWebTransaction(Control control)
		{
			if (control == null)
			{
				throw new ArgumentNullException("control");
			}

			// The search is depth-first, and the control itself is checked before its children, so
			// the first match in pre-order wins.
			if (control is WebTransaction)
			{
				return (WebTransaction)control;
			}

			foreach (Control ctrl in control.Controls)
			{
				WebTransaction retVal = FindWebTransaction(ctrl);
				if (retVal != null)
				{
					return retVal;
				}
			}
			return null;
		}

		/// <summary>
		/// Test a connection with the supplied datasource and connection
		/// </summary>
		/// <param name="driver">The driver to use (full assembly path)</param>
		/// <param name="connectionString">The connection string to be used</param>
		/// <returns>
		/// The exception that occurred, or null if the connection succeeded
		/// </returns>
		public static Exception TestConnection(string driver, string connectionString)
		{
			// Failures are returned as exceptions rather than thrown, so callers can report them.
			Type dType = NNSettings.LoadHintedType(null, driver, false);
			if (dType == null)
			{
				return
					new NolnetException("errDriverType", Messages.E0001, driver, string.Empty);
			}
			ConstructorInfo ci = dType.GetConstructor(new Type[] { typeof(string) });
			if (ci == null)
			{
				return
					new NolnetException("errDriverConstructor", Messages.E0002, dType.FullName);
			}

			// The provider is built with an empty name, and only a SQLDataProvider gets the
			// connection string. Any other provider type is opened without one.
			OdbDataProvider p = ci.Invoke(new object[] { string.Empty }) as OdbDataProvider;
			if (p == null)
			{
				return
					new NolnetException("errDriverConstructor", Messages.E0002, dType.FullName);
			}
			p.Active = true;
			if (p is SQLDataProvider)
			{
				SQLDataProvider s = (SQLDataProvider)p;
				s.ConnectionString = connectionString;
			}
			// Open followed by Close proves the connection works. Any exception raised there
			// becomes the return value.
			try
			{
				p.Open();
				p.Close();
			}
			catch (Exception ex)
			{
				return ex;
			}
			return null;
		}

		/// <summary>
		/// Sets the Nolics connection.
		/// </summary>
		/// <param name="connectionName">Name of the connection.</param>
		/// <returns>An <see cref="OdbDataProvider"/> object</returns>
		public static OdbDataProvider SetConnection(string connectionName)
		{
			return SetConnection(connectionName, string.Empty);
		}

		/// <summary>
		/// Sets the Nolics connection.
		/// </summary>
		/// <param name="connectionName">Name of the connection.</param>
		/// <param name="providerName">Name of the provider.</param>
		/// <returns>An <see cref="OdbDataProvider"/> object</returns>
		public static OdbDataProvider SetConnection(string connectionName, string providerName)
		{
			// The provider is built with a driver constructor that takes one string argument. The
			// constructor is looked up once per driver and cached, then invoked with providerName.
			// The provider is returned already open, and the caller is responsible for closing it.
			if (String.IsNullOrEmpty(connectionName))
				throw new ArgumentNullException("connectionName");

			ConnectionSettings connectionSettings = ConfigHelper.Handler.Connections[connectionName];
			if (connectionSettings == null)
			{
				throw new ConfigurationErrorsException(
					string.Format(Messages.E0000, connectionName));
			}

			ElementInformation element = connectionSettings.ElementInformation;
			// Builds the cache key "DriverAssembly:Driver" in upper case, so two settings that
			// differ only in letter case share one cached constructor.
			string provider =
				string.Format(CultureInfo.InvariantCulture, "{0}:{1}", connectionSettings.DriverAssembly,
							  connectionSettings.Driver).ToUpperInvariant();
			ConstructorInfo ci;
			// This is a double-checked lookup: the first check avoids taking the lock, and the
			// second stops two threads from both reflecting. If the type or constructor is not
			// found, the code throws and nothing is cached, so the next call tries again.
			if (!_constructors.ContainsKey(provider))
			{
				lock (_lock)
				{
					if (!_constructors.ContainsKey(provider))
					{
						Type dType = NNSettings.LoadHintedType(connectionSettings.DriverAssembly,
							connectionSettings.Driver, false);
						if (dType == null)
						{
							throw new NolnetException("errDriverType", Messages.E0001,
								connectionSettings.Driver, connectionSettings.DriverAssembly);
						}

						ci = dType.GetConstructor(new Type[] { typeof(string) });
						if (ci == null)
						{
							throw new NolnetException("errDriverConstructor", Messages.E0002, dType.FullName);
						}
						_constructors[provider] = ci;
					}
				}
			}
			ci = _constructors[provider];
			// The "as" cast yields null when the constructed object is not an OdbDataProvider, and
			// that case is turned into an exception.
			OdbDataProvider retVal = ci.Invoke(new object[] { providerName }) as OdbDataProvider;
			if (retVal == null)
			{
				throw new NolnetException("errDriverConstructor", Messages.E0002);
			}
			retVal.Active = true;
			SQLDataProvider p = retVal as SQLDataProvider;
			if (p != null)
			{
				string connectionString;
				// An inline connectionString takes priority. Only when it is empty is
				// connectionStringName looked up in the application's connectionStrings section.
				// Errors report the source file and line of the configuration element.
				if (!String.IsNullOrEmpty(connectionSettings.ConnectionString))
				{
					connectionString = connectionSettings.ConnectionString;
				}
				else
				{
					string csName = connectionSettings.ConnectionStringName;
					if (String.IsNullOrEmpty(csName))
						throw new ConfigurationErrorsException(Messages.E0003, element.Source, element.LineNumber);
					ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings[csName];
					if (null == setting)
						throw new ConfigurationErrorsException(String.Format(Messages.E0000, csName), element.Source, element.LineNumber);
					connectionString = setting.ConnectionString;
					if (String.IsNullOrEmpty(connectionString))
						throw new ConfigurationErrorsException(String.Format(Messages.E0004, csName), element.Source, element.LineNumber);
				}

				p.ConnectionString = connectionString;
				// Connection pooling is switched off on every provider this method opens.
				p.UseConnectionsPooling = false;
			}
			retVal.Open();
			return retVal;
		}

		#region Internal Members

		/// <summary>
		/// Compares the stored "SchemaVersion" variable with the Build number of the executing
		/// assembly. For example, a stored "12" with build 15 runs provider.Upgrade and then saves
		/// "15". A missing row, a failed load or a value that int.Parse rejects all lead to an
		/// upgrade.
		/// </summary>
		internal static void UpgradeDatabase(OdbDataProvider provider)
		{
			lock (_lock)
			{
				bool doUpgrade = true;
				int version = Assembly.GetExecutingAssembly().GetName().Version.Build;
				Variable c = new Variable();
				c.Name = "SchemaVersion";
				Variable current = null;
				try
				{
					current = (Variable)OdbClass.LoadByPrimaryKey(c, provider, ObDataCache.Current);
					if (current != null)
					{
						int currentVersion = int.Parse(current.Value);
						if (currentVersion == version)
						{
							doUpgrade = false;
						}
					}
				}
				catch
				{
					// Whatever happened, we will assume the schema must be upgraded
					doUpgrade = true;
				}

				if (doUpgrade)
				{
					// An upgrade needs unrestricted security permission. Without it the method
					// throws before changing anything.
					SecurityPermission perm = new SecurityPermission(PermissionState.Unrestricted);
					if (!SecurityManager.IsGranted(perm))
					{
						throw new ProviderDatabaseUpgradeException(
							"DataAccess",
							Assembly.GetExecutingAssembly().FullName);
					}
					provider.Upgrade();
					Transaction tran = new Transaction();
					// When no version row existed, a new one is created. Otherwise the loaded row
					// joins the transaction and is updated.
					if (current == null)
					{
						tran.Create(c, provider);
					}
					else
					{
						c = current;
						tran.Join(c);
					}
					c.Value = version.ToString();
					tran.Commit();
				}
			}
		}

		#region LocalizedString

		/// <summary>
		/// Strings that do not begin with startLang are returned unchanged, and null or empty
		/// becomes string.Empty. Each entry's culture name is compared with CurrentCulture.Name one
		/// character at a time. If at least two characters match, that entry's text is captured and
		/// overwrites any earlier capture. Reading stops at the first endText only when more than
		/// four characters matched. For example, with culture "en-US", "en-GB" yields "Hello" and
		/// then "en-US" yields "Hi", so the result is "Hi". If no entry matches two characters, the
		/// first entry's text is returned.
		/// </summary>
		public static string ExtractFromLocalizedString(string data)
		{
			if (!string.IsNullOrEmpty(data))
			{
				char[] buffer = data.ToCharArray();
				if (buffer[0] == startLang)
				{
					int i = 0;
					bool found = false;
					bool writting = false;
					bool enter = false;
					bool useF = false;
					StringBuilder sb = null;
					char[] currCult = CultureInfo.CurrentCulture.Name.ToCharArray();
					for (int n = 0; n < buffer.Length; n++)
					{
						char buff = buffer[n];
						if (writting)
						{
							if (buff.Equals(endText))
							{
								if (useF)
								{
									break;
								}
								else
								{
									writting = false;
								}
							}
							else
							{
								sb.Append(buff);
							}
						}
						else if (enter && buff.Equals(startText))
						{
							enter = false;
							writting = true;
							sb = new StringBuilder(buffer.Length);
						}
						else if (found)
						{
							// This point is reached on the first mismatching character or after
							// the whole culture name has matched. In both cases, i holds how many
							// characters matched.
							if (i == currCult.Length || !buff.Equals(currCult[i]))
							{
								if (i > 1)
								{
									if (buff.Equals(startText))
									{
										writting = true;
										sb = new StringBuilder(buffer.Length);
									}
									else
									{
										enter = true;
									}
									if (i > 4)
									{
										useF = true;
									}
								}
								found = false;
							}
							i++;
						}
						else
						{
							if (buff.Equals(startLang))
							{
								found = true;
								i = 0;
							}
						}
					}
					if (sb != null)
					{
						return sb.ToString();
					}
					else
					{
						int i1 = data.IndexOf(startText) + 1;
						int i2 = data.IndexOf(endText);
						return data.Substring(i1, i2 - i1);
					}
				}
				else
				{
					return (data);
				}
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Splitting on all three markers gives, for example, "", "en-GB", "Hello", "", "en-US",
		/// "Hi", "". The loop skips the final piece and rebuilds the entries by cycling the written
		/// state through 0, 1 and 2. When a piece equals the current culture name, the piece after
		/// it is replaced with data. If no piece matches, a new entry for the current culture is
		/// appended at the end.
		/// </summary>
		public static string AddToLocalizedString(string str, string data)
		{
			string language = CultureInfo.CurrentCulture.Name;
			if (String.IsNullOrEmpty(str))
			{
				return startLang + language + startText + data + endText;
			}
			else
			{
				byte written = 0;
				bool added = false;
				StringBuilder resp = new StringBuilder();
				string[] s = str.Split(new char[] { startLang, startText, endText });
				for (int i = 0; i < s.Length - 1; i++)
				{
					string ss = s[i];
					if (language.Equals(ss))
					{
						added = true;
						s[i + 1] = data;
					}
					switch (written)
					{
						case 0:
							resp.Append(startLang);
							written = 1;
							break;
						case 1:
							resp.Append(ss);
							resp.Append(startText);
							written = 2;
							break;
						case 2:
							resp.Append(ss);
							resp.Append(endText);
							written = 0;
							break;
						default:
							break;
					}
				}
				if (!added)
				{
					resp.Append(startLang);
					resp.Append(language);
					resp.Append(startText);
					resp.Append(data);
					resp.Append(endText);
				}
				return resp.ToString();
			}
		}

		#endregion //LocalizedString

		#endregion // Internal Methods
	}
}
