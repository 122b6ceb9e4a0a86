/*
 * Trigger timing as distinct bits: around each operation or around the transaction.
 */
using Market.Lib.Persistence.Database.Engine;

namespace Market.Lib.Persistence.Database.Map
{
    public enum PersistTriggerMoment
    {
        After = 1,
        Before = 2,

        AfterTransaction = 4,
        BeforeTransaction = 8
    }
}
