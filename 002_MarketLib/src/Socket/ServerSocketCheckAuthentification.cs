using System.Collections.Generic;

namespace Market.Lib.Socket
{
    /// <summary>
    /// Predicate over a string-to-string dictionary of values that returns a bool.
    /// </summary>
    public delegate bool ServerSocketCheckAuthentification(Dictionary<string, string> values);
}
