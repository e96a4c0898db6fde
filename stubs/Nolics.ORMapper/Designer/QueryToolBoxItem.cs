// Stand-in for the Nolics ORMapper library (which can't be had here): the Visual Studio toolbox
// entries of query classes, plain declarations since the designer is a host that is not rebuilt.
using System;

namespace Nolics.ORMapper.Base.Designer
{
    public class QueryToolBoxItem
    {
    }

    /// <summary>A toolbox entry that stands for the query class that ActualType names.</summary>
    public abstract class Query
    {
        public abstract Type ActualType();
    }
}
