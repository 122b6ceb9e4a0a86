/*
 * Runs one client's login dialogue over a ServerTcpLink. It reads "command value" lines until
 * every command listed in the params has a value, then passes the collected dictionary to the
 * params' check delegate. A malformed or unknown line ends the login at once. A failed check
 * counts as one error and restarts collection from scratch, up to MaxErrors attempts, or without
 * limit when MaxErrors is zero. On success it sends the login-OK code and stores the user name on
 * the link.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Market.Lib.Functions;

namespace Market.Lib.Socket
{
    public class ServerAuthentificationEngine
    {
        ServerAuthentificationParams authParams;
        ServerTcpLink client;
        /// <summary>
        /// Holds the command-to-value pairs for the current attempt only; it is cleared at the
        /// start of every attempt so values from a failed try are never reused.
        /// </summary>
        Dictionary<string, string> values = new Dictionary<string, string>();

        public ServerAuthentificationEngine(ServerAuthentificationParams authParams, ServerTcpLink client)
        {
            this.authParams = authParams;
            this.client = client;
        }
        /// <summary>
        /// Returns true only when every key in authParams.Commands has been received. Extra keys
        /// cannot get in, because the caller rejects commands not in the list.
        /// </summary>
        private bool ValuesOk()
        {
            foreach (string cmd in authParams.Commands)
                if (!values.ContainsKey(cmd))
                    return false;
            return true;
        }
        private bool AuthentificationOk()
        {
            return authParams.CheckAuthentificationMethod(values);
        }
        
        public bool RequestAuthentification()
        {
            try
            {
                int errorCount = 0;

                // Repete até o numero máximo de tentativas
                do
                {
                    values.Clear();
                    
                    while (!ValuesOk())
                    {
                        // The line is split on spaces with quoted text kept whole, so user "ana b"
                        // yields two items and a value containing spaces must be quoted.
                        List<string> _params = SocketUtils.InterpretLine(client.GetValue(), false);
                        // Anything other than exactly one known command plus one value fails the
                        // whole authentication with no retry. Sending the same command twice
                        // simply overwrites the earlier value.
                        if (_params.Count == 2 && authParams.Commands.Contains(_params[0]))
                        {
                            values[_params[0]] = _params[1];
                            client.WriteOK("OK");
                        }
                        else
                        {
                            client.WriteError("Erro de autentificação, comando ou quantidade de parâmetros inválidos", null, client.ServerEngine.CodeInvalidLogin);
                            return false;
                        }
                    }

                    if (AuthentificationOk())
                    {
                        client.WriteOK("Autenficado", client.ServerEngine.CodeLoginOK);
                        client.UserName = authParams.GetUserName(values);
                        return true;
                    }
                    // Example: with MaxErrors 3, the third wrong check makes errorCount 3, the
                    // loop condition fails, and the final "maximum attempts" error is sent.
                    errorCount++;
                    client.WriteError("Erro de autentificação, dados incorretos. Tentativa (" + errorCount + (authParams.MaxErrors>0 ? " de " + authParams.MaxErrors : "") + ")", null, client.ServerEngine.CodeInvalidLogin );

                } while (authParams.MaxErrors==0 || errorCount < authParams.MaxErrors);

                if ( authParams.MaxErrors > 0 )
                    client.WriteError("Erro de autentificação, número máximo de tentativas excedidas", null, client.ServerEngine.CodeInvalidLogin);
                    
            }
            catch( Exception e )
            {
                // A dropped client makes GetValue return null, and InterpretLine then throws when
                // it reads the length; that ends up here. The error is reported to the engine
                // without writing to the client, and the method returns false.
                client.ServerEngine.OnSocketError(client, "Erro inesperado de autentificação", e, false);
            }
            return false;
        }
    }
}
