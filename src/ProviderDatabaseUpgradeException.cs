/*
 * Exceptions for a database upgrade that was refused for a provider. When built from a provider,
 * or from a name and type, the base message is empty, so Message formats a resource text with the
 * stored name and type; a non-empty message passed in is returned unchanged.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Configuration.Provider;

namespace Telerik.DataAccess
{
	public class ProviderDatabaseUpgradeException : DatabaseUpgradeSecurityException 
	{
		private string providerName;
		private string providerType;

		public ProviderDatabaseUpgradeException(string message) : base(message)
		{
		}
		
		/// <summary>
		/// Uses the provider's Name and its runtime type's full name.
		/// </summary>
		public ProviderDatabaseUpgradeException(ProviderBase provider) : this(provider.Name, provider.GetType().ToString())
		{
		}

		public ProviderDatabaseUpgradeException(string providerName, string providerType) : base(string.Empty)
		{
			this.providerName = providerName;
			this.providerType = providerType;
		}

		public override string Message
		{
			get
			{
				if (String.IsNullOrEmpty(base.Message))
					return String.Format(Resources.Messages.ProviderDatabaseUpgradeException, providerName, providerType);

				return base.Message;
			}
		}
	}

	public class DatabaseUpgradeSecurityException : Exception 
	{
		public DatabaseUpgradeSecurityException(string message) : base(message)
		{
		}
	}
}
