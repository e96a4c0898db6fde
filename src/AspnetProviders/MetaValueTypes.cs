/*
 * Lists five value kinds: text, date and time, integer, floating point and boolean.
 */
using System;
using Nolics.ORMapper.Base;

namespace Telerik.DataAccess.AspnetProviders
{
    public enum MetaValueTypes
    {
        Text,
        DateTime,
        Integer,
        FloatingPoint,
        Boolean
    }
}
