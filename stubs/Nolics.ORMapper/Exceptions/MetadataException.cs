// Stand-in for the Nolics ORMapper library (which can't be had here): the error of metadata that
// can't be used as asked.
using Nolics.ORMapper.Base;

namespace Nolics.ORMapper.Exceptions
{
    public class MetadataException : NolnetException
    {
        public MetadataException(string format, params object[] args)
            : base("errMetadata", format, args)
        {
        }
    }
}
