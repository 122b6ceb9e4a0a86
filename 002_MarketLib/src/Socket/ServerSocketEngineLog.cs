namespace Market.Lib.Socket
{
    /// <summary>
    /// Handler signature that receives one log message as a string.
    /// </summary>
    public delegate void ServerSocketEngineLog(string msg);
}
