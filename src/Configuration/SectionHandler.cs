using System.ComponentModel;
using System.Configuration;

namespace Telerik.DataAccess.Configuration
{
	/// <summary>
	/// A configuration section handler.
	/// </summary>
	public class SectionHandler: ConfigurationSection
	{
		/// <summary>
		/// The method returns the default connection name.
		/// </summary>
		[StringValidator(MinLength = 1)]
		[ConfigurationProperty("defaultConnection", DefaultValue = "DefaultConnection")]
		[TypeConverter(typeof(WhiteSpaceTrimStringConverter))]
		public string DefaultConnection
		{
			// Must be at least 1 character long; surrounding whitespace is trimmed by the
			// converter.
			get { return (string)this["defaultConnection"]; }
			set { this["defaultConnection"] = value; }
		}

		/// <summary>
		/// The method returns the connection 
		/// </summary>
		[ConfigurationProperty("connections")]
		public ConnectionSettingsColection Connections
		{
			get { return (ConnectionSettingsColection)this["connections"];}
		}

		/// <summary>
		/// The method returns the cache dependency.
		/// </summary>
		[ConfigurationProperty("cacheDependency")]
		public CacheDependencyElement CacheDependency
		{
			get { return (CacheDependencyElement)this["cacheDependency"]; }
		}
	}

	public class ConfigHelper
	{
		/// <summary>
		/// Read once in the static initializer. If the "telerik/dataAccess" section is missing,
		/// Handler is null and later configuration edits are not picked up.
		/// </summary>
		static SectionHandler handler = (SectionHandler)ConfigurationManager.GetSection("telerik/dataAccess");

		public static SectionHandler Handler
		{
			get { return handler; }
		}
	}
}
