// Stand-in for the configuration engine's I/O item comparer: items are equal when their ids are.
using System.Collections.Generic;

namespace Configuration.Generator.Shared.XmlModels.Comparers
{
    public class IoItemComparerById : IEqualityComparer<IoItem>
    {
        public bool Equals(IoItem x, IoItem y) => x?.IoId == y?.IoId;

        public int GetHashCode(IoItem obj) => obj.IoId;
    }
}
