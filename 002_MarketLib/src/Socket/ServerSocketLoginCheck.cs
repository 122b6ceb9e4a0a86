namespace Market.Lib.Socket
{
    /// <summary>
    /// Predicate that takes a user string and a pass string and returns a bool.
    /// </summary>
    public delegate bool ServerSocketLoginCheck(string user, string pass);
}
