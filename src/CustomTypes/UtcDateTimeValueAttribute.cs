using System;
using Nolics.ORMapper.Base;

namespace Telerik.DataAccess.CustomTypes
{
    /// <summary>
    /// Specialized field value attribute for DateTime children - saves in UTC manner
    /// </summary>
    public class UtcDateTimeValueAttribute : DateValueAttribute
    {
        #region Constructors

        /// <summary>
        /// Superfast constructor
        /// </summary>
        public UtcDateTimeValueAttribute()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Convert to datasource format
        /// </summary>
        /// <param name="value">Value from the business object</param>
        /// <returns>Datasource representation</returns>
        public static object ValueToDS(DateTime value)
        {
            // Years up to 1753 are treated as unset and stored as null, which keeps dates before
            // the SQL Server datetime minimum out of the database.
            if (value.Year > 1753)
            {
                // Stored in UTC; an Unspecified kind is converted as if it were local time.
                return value.ToUniversalTime();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Convert from Datasource format
        /// </summary>
        /// <param name="value">Datasource representation</param>
        /// <returns>Business object representation</returns>
        public static DateTime ValueFromDS(object value)
        {
            // A null from the data source maps back to DateTime.MinValue, which ValueToDS turns
            // into null again, so unset dates round-trip.
            if (value == null)
            {
                return DateTime.MinValue;
            }

            DateTime date = (DateTime)value;
            if (date.Year > 1753)
            {
                // Values stored as UTC come back as local time for the business object.
                return date.ToLocalTime();
            }
            else
            {
                // Old dates are returned unchanged and are not converted.
                return date;
            }
        }

        #endregion
    }
}
