/*
 * Selects whether an intercepted domain value is the object value or the persist value.
 */
using Market.Lib.Persistence.Database.Engine;

namespace Market.Lib.Persistence.Database.Map
{
    public enum DomainInterceptValueType
    {
        GetObjectValue,
        GetPersistValue,
    }
}
