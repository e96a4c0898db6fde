/*
 * An exception whose message is built by string.Format, so ("bad {0}", "x") gives "bad x".
 */
using System;

using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Generator;
using Nolics.ORMapper.Collection;

namespace Telerik.DataAccess.CustomTypes
{
	public class DataException : System.ApplicationException
    {
        public DataException(string format, params object[] args)
            : base(string.Format(format, args))
        {
        
        }
    }
}
