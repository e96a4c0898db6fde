using System.Configuration;

namespace Telerik.DataAccess.Configuration
{
	/// <summary>
	/// Defines the connection configuration settings
	/// </summary>
	public class ConnectionSettings : ConfigurationElement
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionSettings"/> class.
		/// </summary>
		public ConnectionSettings()
			: base()
		{
		}

		/// <summary>
		/// Gets the name.
		/// </summary>
		/// <value>The name.</value>
		[ConfigurationProperty("name")]
		public string Name
		{
			get
			{
				// Values are stored under the XML attribute key "name", which must match the
				// ConfigurationProperty name above; the collection also uses this value as the
				// element key.
				return (string)this["name"];
			}
			set
			{
				this["name"] = value;
			}
		}

		/// <summary>
		/// Gets the driver.
		/// </summary>
		/// <value>The driver.</value>
		[ConfigurationProperty("driver")]
		public string Driver
		{
			get
			{
				// Read together with DriverAssembly to locate the provider type; the driver type
				// needs a constructor taking a single string.
				return (string)this["driver"];
			}
			set
			{
				this["driver"] = value;
			}
		}

		/// <summary>
		/// Gets the driver assembly.
		/// </summary>
		/// <value>The driver assembly.</value>
		[ConfigurationProperty("driverAssembly")]
		public string DriverAssembly
		{
			get
			{
				return (string)this["driverAssembly"];
			}
			set
			{
				this["driverAssembly"] = value;
			}
		}

		/// <summary>
		/// Gets the default source.
		/// </summary>
		/// <value>The default source.</value>
		[ConfigurationProperty("defaultSource")]
		public string DefaultSource
		{
			get
			{
				return (string)this["defaultSource"];
			}
			set
			{
				this["defaultSource"] = value;
			}
		}

		/// <summary>
		/// Gets the name of the connection string.
		/// </summary>
		/// <value>The name of the connection string.</value>
		[ConfigurationProperty("connectionStringName")]
		public string ConnectionStringName
		{
			get
			{
				// Used only when ConnectionString is empty; it names an entry in the standard
				// connectionStrings section.
				return (string)this["connectionStringName"];
			}
			set
			{
				this["connectionStringName"] = value;
			}
		}

		/// <summary>
		/// Gets the connection string.
		/// </summary>
		/// <value>The connection string.</value>
		[ConfigurationProperty("connectionString")]
		public string ConnectionString
		{
			get
			{
				// When set and non-empty, this value takes precedence over ConnectionStringName.
				return (string)this["connectionString"];
			}
			set
			{
				this["connectionString"] = value;
			}
		}
	}
}
