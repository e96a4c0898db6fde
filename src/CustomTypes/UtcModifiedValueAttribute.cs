using System;
using Nolics.ORMapper.Base;

namespace Telerik.DataAccess.CustomTypes
{
    /// <summary>
    /// Specialized field value attribute that employs current UTC in place of null/<see cref="DateTime.MinValue"/>
    /// </summary>
    public class UtcModifiedValueAttribute : DateValueAttribute
    {
        #region Constructors

        /// <summary>
        /// Superfast constructor
        /// </summary>
        public UtcModifiedValueAttribute()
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
            // MinValue means "not set", so the current UTC time is stored instead, for example on
            // first save of a modified-date field.
            if (value == DateTime.MinValue)
            {
                return DateTime.Now.ToUniversalTime();
            }
            else if (value.Year > 1753)
            {
                return value.ToUniversalTime();
            }
            else
            {
                // Other dates in year 1753 or earlier are stored as null, unlike MinValue.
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
            // A null from the data source maps to MinValue, so the next save stamps the current
            // time.
            if (value == null)
            {
                return DateTime.MinValue;
            }

            DateTime date = (DateTime)value;
            if (date.Year > 1753)
            {
                return date.ToLocalTime();
            }
            else
            {
                return date;
            }
        }

        #endregion
    }
}
