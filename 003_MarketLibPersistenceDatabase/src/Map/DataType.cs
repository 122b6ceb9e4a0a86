/*
 * Column data types, each a distinct power of two so they can be combined as masks; Unknow is 0.
 */
using System;
using Market.Lib.Persistence.Database.Engine;

namespace Market.Lib.Persistence.Database.Map
{
    public enum DataType
    {
        Char = 1,
        Varchar = 2,
        Integer = 4,
        Numeric = 8,
        Double = 16,
        Decimal = 32,
        Date = 64,
        Time = 128,
        DateTime = 256,
        Boolean = 512,
        SmallInt = 1024,
        BigInt = 2048,

        Unknow = 0
    }
}
