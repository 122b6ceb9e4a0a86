/*
 * Exception raised with only a message, built on the shared MException base.
 */
using System;

namespace Market.Lib.Persistence.Database.Engine
{
    public class LoaderException : MException
    {
        public LoaderException(String message)
            : base(message)
        {

        }
    }
}
