namespace Market.Lib.Socket
{
    /// <summary>
    /// Handler signature that takes a ServerTcpLink, the same shape as ServerSocketClientConnect.
    /// </summary>
    public delegate void ServerSocketError(ServerTcpLink client);
}
