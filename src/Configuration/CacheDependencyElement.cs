using System;
using System.Configuration;
using System.ComponentModel;
using System.Configuration.Provider;


namespace Telerik.DataAccess.Configuration
{
	/// <summary>
	/// A cache dependency configuration element.
	/// </summary>
	public class CacheDependencyElement : ConfigurationElement
	{
		/// <summary>
		/// The method returns the cache dependency mode.
		/// </summary>
		[ConfigurationProperty("mode", DefaultValue = CacheDependancyMode.InMemory, IsRequired = false)]
		public CacheDependancyMode Mode
		{
			get { return (CacheDependancyMode)this["mode"]; }
			set { this["mode"] = value; }
		}

		/// <summary>
		/// The method returns the connection name to the database.
		/// </summary>
		[StringValidator(MinLength = 1)]
		[ConfigurationProperty("connectionStringName", DefaultValue = "DefaultConnection") ]
		[TypeConverter(typeof(WhiteSpaceTrimStringConverter))]
		public string ConnectionStringName
		{
			get { return (string)this["connectionStringName"]; }
			set { this["connectionStringName"] = value; }
		}

		/// <summary>
		/// The method returns the number of milliseconds for the cache dependacy to check the expired objects.
		/// </summary>
		[ConfigurationProperty("checkExpriredInterval", DefaultValue = 1000, IsRequired = false)]
		public int CheckExpriredInterval
		{
			// Interval in milliseconds; it defaults to 1000, which is one second. The attribute
			// name is used exactly as it is spelled.
			get { return (int)this["checkExpriredInterval"]; }
			set { this["checkExpriredInterval"] = value; }
		}

		/// <summary>
		/// The method returns the type of the custom cache dependency.
		/// </summary>
		[ConfigurationProperty("type", DefaultValue = "", IsRequired = false)]
		public string Type
		{
			// Defaults to an empty string when the attribute is not given.
			get { return (string)this["type"]; }
			set { this["type"] = value; }
		}
	}
}
