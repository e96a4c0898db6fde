/*
 * Enumerates two cache dependency modes: InMemory and InDatabase.
 */
namespace Telerik.DataAccess.Configuration
{
    public enum CacheDependancyMode
    {InMemory,InDatabase}
}
