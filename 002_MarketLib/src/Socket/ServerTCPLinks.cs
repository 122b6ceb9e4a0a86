/*
 * A named list type for the engine's live client links, adding no members.
 */
using System.Collections.Generic;

namespace Market.Lib.Socket
{
    public class ServerTCPLinks : List<ServerTcpLink>
    {
        // Construtor
        public ServerTCPLinks() { }
    }
}
