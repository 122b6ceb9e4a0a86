/*
 * Sink that receives SQL text to be logged.
 */
using System;

namespace Market.Lib.Persistence.Log
{
    public interface IDatabaseLog
    {
        void Log(String sql);
    }
}
