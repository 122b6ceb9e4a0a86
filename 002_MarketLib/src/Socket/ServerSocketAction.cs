/*
 * Handler signature that takes the ServerTcpLink of one client.
 */
namespace Market.Lib.Socket
{
    public delegate void ServerSocketAction(ServerTcpLink client);
}
