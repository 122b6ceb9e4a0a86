/*
 * A line-based TCP server. Start launches a background thread that listens on Port on all local
 * addresses and wraps each accepted TcpClient in a ServerTcpLink. Each link adds itself to
 * Connections and reads commands on its own thread. Links call back into the engine for logging,
 * error reporting and CallCommandMethod, which looks the command name up in Commands and runs its
 * handler. The Code strings are prefixed to reply lines. Stop closes every link, then the
 * listener, and clears the fields that the accept loop checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using Market.Lib.Functions;

namespace Market.Lib.Socket
{
    public class ServerEngine
    {
        // Construtor
        public ServerEngine(int port, ServerSocketEngineLog logEngine = null)
        {
            _log = logEngine;
            this.Port = port;
            this.Connections = new ServerTCPLinks();
            this.MaxLoginError = 1;
        }
        // Atribuições mínimas necessárias
        public int Port { get; set; }
        public ServerTCPLinks Connections { get; set; }

        // Códigos padrão
        public string CodeOK { get; set; }
        public string CodeError { get; set; }
        public string CodeStatus { get; set; }
        public string CodeLoginOK { get; set; }
        public string CodeInvalidLogin { get; set; }
        
        public int MaxLoginError { get; set; }
        /// <summary>
        /// Each link cuts incoming text at this token; the trimmed text before it is one command
        /// line.
        /// </summary>
        public string EndCommandToken = "\n";
        /// <summary>
        /// This is compared with Equals against the whole trimmed line, so only the exact word ends
        /// the session.
        /// </summary>
        public string DisconnectCommand = "quit";
        public string WelcomeMessage { get; set; }
        public ServerAuthentificationParams Authentification { get; set; }

        // Evento de recebimento de sinais do client
        public event ServerSocketError SocketError;
        public event ServerSocketAction ClientConnect;
        /// <summary>
        /// Here LoginCheck only acts as a switch: a link calls OnClientLoginOK after a successful
        /// login only when both are set.
        /// </summary>
        public ServerSocketLoginCheck LoginCheck;
        public ServerSocketClientConnect OnClientLoginOK;

        // Conexões do servidor TCP
        public bool Active 
        { 
            // The listener is created inside RunServer on the worker thread, so Active can still
            // read false just after Start returns.
            get { return listener!=null; }
        }


        /// <summary>
        /// Keys are command names matched with the dictionary's default string comparison. A
        /// handler receives the link, the command, its parameters and the raw line.
        /// </summary>
        public Dictionary<string, Action<ServerTcpLink, string, List<string>, string>> Commands = new Dictionary<string, Action<ServerTcpLink, string, List<string>, string>>();

        // Variáveis locais
        private Thread _thread;
        private TcpListener listener;
        private ServerSocketEngineLog _log;


        /// <summary>
        /// Nothing is written when sendToClient is false or the link is no longer connected, but
        /// SocketError subscribers are raised in every case.
        /// </summary>
        protected internal void OnSocketError( ServerTcpLink client, string msg, Exception e, bool sendToClient = true)
        {
            if (sendToClient && client.Connected)
                client.WriteError(msg, e);
            if (SocketError != null)
                SocketError(client);
        }

        protected internal void OnClientConnect(ServerTcpLink client)
        {
            if (ClientConnect != null)
                ClientConnect(client);
        }

        /// <summary>
        /// Adiciona um log diretivamente a engine
        /// </summary>
        public void AddLog(string msg)
        {
            if (_log != null) _log(msg);
        }
        public void AddLineLog(string msg)
        {
            AddLog(msg + "\r\n");

        }
        
        /// <summary>
        /// Inicia servidor TCP
        /// </summary>
        public void Start()
        {
            // Start returns at once; binding the port and accepting clients both happen on this
            // thread.
            _thread = new Thread(RunServer);
            _thread.Name = "Monitorar porta " + Port;
            _thread.Start();
            
        }
        /// <summary>
        /// Finaliza o serviço
        /// </summary>
        public void Stop()
        {
            try
            {
                try
                {
                    // Fecha clients
                    while (Connections.Count > 0)
                    {
                        // Each link's Stop removes it from Connections, so index 0 moves on to the
                        // next link. Passing true makes each link send the disconnect notice
                        // first.
                        Connections[0].Stop(true);
                    }
                }
                finally
                {
                    // The listener is stopped in finally so it closes even if a link throws. The
                    // accept loop ends once the outer finally has set listener and _thread to
                    // null.
                    listener.Stop();
                }
            }
            catch (Exception e)
            {
                // Exceção de threads abortadas
                Console.WriteLine("Erro ao parar serviço.\n" + e.Message);
            }
            finally
            {
                listener = null;
                _thread = null;
                Connections.Clear();
            }
            
        }
        /// <summary>
        /// Monitora chegadas de client
        /// </summary>
        private void RunServer()
        {
            listener = new TcpListener(IPAddress.Any, Port);
            listener.Start();

            // Any accept failure, including the one caused by Stop, is swallowed by the empty
            // catch, and the loop then re-checks both fields.
            while ( listener != null && _thread != null )
            {
                try
                {
                    // Incoming the Tcp Client.    

                    TcpClient client = listener.AcceptTcpClient();
                    // The fields are checked again after the blocking accept, because Stop may
                    // have run while the thread was waiting.
                    if (client != null && _thread != null && listener != null)
                    {
                        ServerTcpLink sl = new ServerTcpLink(this, client);
                        sl.Start();                        
                    } 

                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// cmd is null when the link parsed an empty line, and such lines are ignored silently.
        /// </summary>
        public void CallCommandMethod(string cmd, List<string> _params, ServerTcpLink client, string rawCmd)
        {
            if (cmd == null )
                return;

            Action<ServerTcpLink, string, List<string>, string> callMethod = null;
            if (Commands.TryGetValue(cmd, out callMethod))
            {
                // The handler runs on a new thread but is joined at once, so the calling link
                // thread waits until the handler finishes before reading further input.
                Thread thread = new Thread(()=>{
                        callMethod(client, cmd, _params, rawCmd);
                    });
                thread.Start();
                thread.Join();
                return;
            }
            // Unknown commands are echoed back, re-quoting parameters that contain spaces: cmd
            // "go" with params [a, "b c"] gives "Comando desconhecido: go a \"b c\"".
            string ps = "";
            foreach(string p in _params)
                if ( p.IndexOf(' ') > -1)
                    ps += " \"" + p + "\"";
                else
                    ps += " " + p;


            client.WriteError("Comando desconhecido: " + cmd + ps);
            
        }


        
    }
}
