namespace Market.Lib.Socket
{
    /// <summary>
    /// Handler signature that gets the ServerTcpLink of a connecting client.
    /// </summary>
    public delegate void ServerSocketClientConnect(ServerTcpLink client);
}
