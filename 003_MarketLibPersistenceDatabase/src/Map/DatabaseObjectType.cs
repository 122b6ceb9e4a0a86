/*
 * Kinds of database object: schema, domain, table, or unknown.
 */
using Market.Lib.Persistence.Database.Engine;

namespace Market.Lib.Persistence.Database.Map
{
    public enum DatabaseObjectType
    {
        Schema,
        Domain,
        Table,
        Unknown
    }
}
