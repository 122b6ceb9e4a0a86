/*
 * Persist events as distinct bits, so insert, update and delete can combine.
 */
using Market.Lib.Persistence.Database.Engine;

namespace Market.Lib.Persistence.Database.Map
{
    public enum PersistTriggerEvent
    {
        Insert = 1,
        Update = 2,
        Delete = 4
    }
}
