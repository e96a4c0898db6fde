using System;
using System.Configuration;

namespace Telerik.DataAccess.Configuration
{
	/// <summary>
	/// A collection of <see cref="ConnectionSettings"/>
	/// </summary>
	[ConfigurationCollection(typeof(ConnectionSettings))]
	public class ConnectionSettingsColection : ConfigurationElementCollection
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectionSettingsColection"/> class.
		/// </summary>
		public ConnectionSettingsColection()
			: base()
		{
		}

		/// <summary>
		/// Gets or sets the <see cref="Telerik.DataAccess.Configuration.ConnectionSettings"/> at the specified index.
		/// </summary>
		/// <value></value>
		/// <returns>The <see cref="System.Configuration.ConfigurationElement"/>.</returns>
		public ConnectionSettings this[int index]
		{
			get
			{
				return (ConnectionSettings)BaseGet(index);
			}
			set
			{
				// Replacing at an index removes the existing element first, so the collection
				// count stays the same.
				if (BaseGet(index) != null)
					BaseRemoveAt(index);
				BaseAdd(index, value);
			}
		}

		/// <summary>
		/// Gets the <see cref="Telerik.DataAccess.Configuration.ConnectionSettings"/> with the specified key.
		/// </summary>
		/// <value></value>
		public new ConnectionSettings this[string key]
		{
			// Lookup uses the key returned by GetElementKey, the Name property; an unknown name
			// yields null rather than throwing.
			get { return (ConnectionSettings)BaseGet(key); }
		}

		/// <summary>
		/// Adds the specified connection settings.
		/// </summary>
		/// <param name="connectionSettings">The connection settings.</param>
		public void Add(ConnectionSettings connectionSettings)
		{
			// Adding a second element with a Name already present is handled by the base
			// collection's key rules, since Name is the key.
			BaseAdd(connectionSettings);
		}

		/// <summary>
		/// Clears the entire <see cref="T:System.Configuration.ConfigurationElementCollection"/> object.
		/// </summary>
		public new void Clear()
		{
			base.BaseClear();
		}

		/// <summary>
		/// When overridden in a derived class, creates a new <see cref="T:System.Configuration.ConfigurationElement"/>.
		/// </summary>
		/// <returns></returns>
		protected override ConfigurationElement CreateNewElement()
		{
			// Called by the configuration system for each element it reads, so every entry becomes
			// a ConnectionSettings.
			return new ConnectionSettings();
		}

		/// <summary>
		/// Gets the element key for a specified configuration element when overridden in a derived class.
		/// </summary>
		/// <param name="element">The <see cref="T:System.Configuration.ConfigurationElement"/> to return the key for.</param>
		/// <returns>
		/// An <see cref="T:System.Object"/> that acts as the key for the specified <see cref="T:System.Configuration.ConfigurationElement"/>.
		/// </returns>
		protected override object GetElementKey(ConfigurationElement element)
		{
			// Name is the key, so names must be unique within the collection; an element without a
			// name gets a null key.
			return ((ConnectionSettings)element).Name;
		}

		/// <summary>
		/// Removes the <see cref="Telerik.DataAccess.Configuration.ConnectionSettings"/> with the specified name.
		/// </summary>
		/// <param name="name">The name.</param>
		public void Remove(String name)
		{
			BaseRemove(name);
		}
	}
}
