/*
 * Describes what a login requires: the command keys to collect, how many failed checks are
 * allowed, and a delegate that judges the collected values. RequestAuthentification skips login
 * entirely when no commands are listed and refuses it when the delegate is missing. Otherwise it
 * runs a ServerAuthentificationEngine. SimpleServerAuthentificationParams presets the keys "user"
 * and "pass" and reads them back from the collected values.
 */
using System;
using System.Collections.Generic;

namespace Market.Lib.Socket
{
    public class ServerAuthentificationParams
    {
        /// <summary>
        /// Zero means unlimited attempts, since the engine keeps looping while MaxErrors is 0.
        /// </summary>
        public int MaxErrors { get; set; }
        
        // chaves de comandos
        public List<string> Commands { get; set; }

        // Campos de metodos
        public ServerSocketCheckAuthentification CheckAuthentificationMethod;

        public ServerAuthentificationParams()
        {
            MaxErrors = 0;
            Commands = new List<string>();
        }
        /// <summary>
        /// Inicia o processo de autentificação do client, métodos da engine embutida neste método
        /// </summary>
        public bool RequestAuthentification(ServerTcpLink client)
        {
            // With an empty Commands list, every client counts as authenticated without exchanging
            // any line.
            if (Commands.Count > 0)
            {
                if (this.CheckAuthentificationMethod == null)
                {
                    Console.WriteLine("Método se autentificação do socket não implementado");
                    return false;
                }

                ServerAuthentificationEngine ae = new ServerAuthentificationEngine(this, client);
                return ae.RequestAuthentification();
            }
            else
                return true;
        }
        /// <summary>
        /// The base version returns null, so the link's UserName stays null unless a subclass
        /// overrides this.
        /// </summary>
        public virtual string GetUserName(Dictionary<string, string> values)
        {
            return null;
        }
        
    }
    public class SimpleServerAuthentificationParams  : ServerAuthentificationParams
    {
        public SimpleServerAuthentificationParams() : base()
        {
            Commands.Add("user");
            Commands.Add("pass");
        }
        public override string GetUserName(Dictionary<string, string> values)
        {
            string user = null;
            // TryGetValue leaves user null when the client never sent the key.
            values.TryGetValue("user", out user);
            return user;
        }
        public virtual string GetPassword(Dictionary<string, string> values)
        {
            string pass = null;
            values.TryGetValue("pass", out pass);
            return pass;
        }
    }
}
