namespace Telerik.DataAccess.AspnetProviders {
    using System;
    using System.IO;

    /// <summary>
    /// Parameter checks and defaults shared by the providers, following the rules of the ASP.NET
    /// providers.
    /// </summary>
    internal static class SecUtility {
        /// <summary>
        /// Trims the parameter, then refuses a null (when checkForNull), an empty value (when
        /// checkIfEmpty), a comma (when checkForCommas) or more than maxSize characters (when maxSize
        /// is above 0). A null that is allowed is left as it is.
        /// </summary>
        internal static void CheckParameter(ref string param, bool checkForNull, bool checkIfEmpty, bool checkForCommas, int maxSize, string paramName) {
            if (param == null) {
                if (checkForNull)
                    throw new ArgumentNullException(paramName);
                return;
            }

            param = param.Trim();
            if (checkIfEmpty && param.Length < 1)
                throw new ArgumentException(string.Format("The parameter '{0}' must not be empty.", paramName), paramName);

            if (maxSize > 0 && param.Length > maxSize)
                throw new ArgumentException(string.Format(Telerik.DataAccess.Resources.Messages.ParameterTooLong, paramName, maxSize), paramName);

            if (checkForCommas && param.Contains(","))
                throw new ArgumentException(string.Format("The parameter '{0}' must not contain commas.", paramName), paramName);
        }

        /// <summary>
        /// The web application's virtual path, or outside a web application the name of the running
        /// program without its extension; "/" when neither is known. The path is read from the data
        /// that ASP.NET gives the application domain, since touching its hosting environment
        /// outside a web application replaces the configuration that the providers read.
        /// </summary>
        internal static string GetDefaultAppName() {
            string appName = AppDomain.CurrentDomain.GetData(".appVPath") as string;
            if (String.IsNullOrEmpty(appName))
                appName = Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
            return String.IsNullOrEmpty(appName) ? "/" : appName;
        }
    }
}
