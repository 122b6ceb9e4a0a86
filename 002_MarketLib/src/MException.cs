/*
 * Defines the library's exception types: MException only forwards each standard Exception
 * constructor to its base. MBaseException adds a public Solution and Detail string, which start
 * empty and are filled only by the longer constructors, so a handler can show a message, a
 * suggested remedy and extra detail together.
 */
using System;
using System.Runtime.Serialization;

namespace Market.Lib
{
    /// <summary>
    /// Exceção padrão
    /// </summary>
    public class MException : Exception
    {
        public MException() : base() { }        
        public MException(string message) : base(message) { }
 
        /// <summary>
        /// This protected constructor lets the exception be rebuilt from SerializationInfo when it
        /// crosses a serialization boundary.
        /// </summary>
        [System.Security.SecuritySafeCritical]
        protected MException(SerializationInfo info, StreamingContext context) : base(info, context) { }
        

        public MException(string message, Exception innerException) : base(message, innerException) { }
    }
    
    /// <summary>
    /// Exceção padrão
    /// </summary>
    public class MBaseException : MException
    {
        /// <summary>
        /// Both fields are public and writable, so they can still be changed after construction.
        /// </summary>
        public string Solution = string.Empty;
        public string Detail   = string.Empty; 

        public MBaseException(string message) : base(message) 
        {
            Solution = string.Empty;
            Detail   = string.Empty; 
        }
        public MBaseException( string message, string solution ) : base(message) 
        {
            Solution = solution;
            Detail   = string.Empty; 
        }
        public MBaseException( string message, string solution,  string detail ) : base(message) 
        {
            Solution = solution;
            Detail = detail; 
        }

    }
}
