/*
 * Chooses whether a database update recreates or updates objects, and pairs that mode with option
 * flags.
 */
using System;

namespace Market.Lib.Persistence.Database.Engine
{
    public enum DatabaseUpdateMode : int
    {
        Recreate = 0,
        Update = 1
    }

    public struct DatabaseUpdateParams
    {
        public DatabaseUpdateMode Mode;
        public DatabaseUpdateFlags Flags;
    }
}
