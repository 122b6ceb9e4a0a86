/*
 * Handles one connected client. Construction takes the network stream and prepares a monitor
 * thread. Start registers the link in the engine's Connections, sends the welcome text and raises
 * ClientConnect. The monitor thread then runs optional authentication followed by a read loop.
 * GetValue assembles UTF-8 text up to the engine's end token, ProcessCmd splits it into a command
 * and quote-aware parameters for the engine, and the Write methods send code-prefixed reply lines.
 * Stop closes the client, stream and thread and removes the link from the engine.
 */
using System.Net.Sockets;
using System.Threading;
using Market.Lib.Functions;
using System;
using System.Collections.Generic;
using System.Text;

namespace Market.Lib.Socket
{
    public class ServerTcpLink
    {
        // Constantes
        private const int BUFFER_SIZE = 1024;
        public const string END_LINE = "\r\n";

        // Variáveis Internas
        private TcpClient _tcpClient;
        private NetworkStream _stream;
        private Thread _thread;

        // O que uma leitura trouxe além do fim do comando, e os bytes UTF-8 de um caractere partido entre leituras
        private string _pending = "";
        /// <summary>
        /// The Decoder keeps state between calls, so a multi-byte UTF-8 character split across two
        /// reads is joined correctly instead of being decoded as two broken halves.
        /// </summary>
        private readonly Decoder _decoder = Encoding.UTF8.GetDecoder();

        // Contra de painel auxiliar que impede que um comando (Thread nova) comece antes do outro terminar
        private int _lockCommandsCount;

        // Referência a engine principal
        private ServerEngine _engine;
        public ServerEngine ServerEngine 
        { 
            set { _engine = value; }
            get { return _engine; }
        }

        public TcpClient TcpClient 
        {
            set { _tcpClient = value; }
            get { return _tcpClient; }
        }
        public string UserName { get; set; }

        public Dictionary<string, object> Session = new Dictionary<string, object>();

        public bool Connected
        {
            get
            {
                // Stop sets the thread, stream and client to null, so after it runs this is false
                // and every loop in this class ends.
                return _thread != null
                    && _stream != null
                    && _tcpClient != null
                    && _tcpClient.Connected
                    && _stream.CanWrite;
            }
        }
        // Construtor
        public ServerTcpLink(ServerEngine serverEngine, TcpClient tcpClient)
        {
            _engine    = serverEngine;
            _tcpClient = tcpClient;
            UserName   = null;
            // The stream is taken here rather than on the thread, so Start can already write the
            // welcome message before monitoring begins.
            _stream = _tcpClient.GetStream();
            _thread = new Thread(StartMonitor);
            _thread.Name = "Monitar conexão com o client";

        }
        
        // Inicia serviço        
        public void Start()
        {
            // Marca conectado
            _engine.Connections.Add(this);
            
            // Envia menssagen inicial
            if (!_engine.WelcomeMessage.IsEmpty(true))
                WriteLineStatus(_engine.WelcomeMessage);
            // ClientConnect fires before the monitor thread starts, so its handlers run ahead of
            // any authentication exchange.
            _engine.OnClientConnect(this);

            _thread.Start();
        }

        // Monitora comandos do Client 
        private void StartMonitor()
        {           
            // The counter is reset here, before any command can be processed.
            _lockCommandsCount = 0;

            string commandLine = "";

            // Se necessário realiza autentificação passo a passo
            if ( _engine.Authentification != null )
            {
                // Se autentificação OK prossegue
                if (_engine.Authentification.RequestAuthentification(this) )
                {
                    // OnClientLoginOK runs only when LoginCheck is also set; with just one of them
                    // set, nothing is called.
                    if ( this._engine.LoginCheck != null && this._engine.OnClientLoginOK != null )
                      this._engine.OnClientLoginOK(this);

                    // A failed login calls Disconnect, which sends the notice and stops the link,
                    // so Connected below is false and no commands are read.
                    WriteLineStatus("Bem vindo " + this.UserName + "!");
                }
                else
                    Disconnect();
            }
            
            // Recebe comandos enquanto está conectado
            if (Connected) 
            {
                // Each iteration handles exactly one command line; GetValue blocks until a full
                // line arrives or the link stops.
                while (Connected)
                {
                    // Le do stream
                    commandLine = GetValue();

                    // Pode desconectar no meio do comando
                    if (Connected)
                    {
                        // The engine log receives the raw line with "\r\n" appended by AddLineLog.
                        _engine.AddLineLog(commandLine);
                        ProcessCmd(commandLine);
                    }
                }
            }
          
        }
        // Le dados do client
        public string GetValue(int timeoutSeconds = -1)
        {
            // Returns the trimmed text before the first end token and keeps what follows it in
            // _pending for the next call. Example with "\n": a read of "ls\nput x\n" returns "ls"
            // and leaves "put x\n", so the next call returns "put x" without touching the socket.
            if (Connected)
            {
                string eot = _engine.EndCommandToken;              
                byte[] buffer = new byte[BUFFER_SIZE];
                char[] chars = new char[Encoding.UTF8.GetMaxCharCount(BUFFER_SIZE)];
                string result = _pending;

                while (Connected)
                {
                    try
                    {
                        int end = result.IndexOf(eot, StringComparison.Ordinal);
                        if (end >= 0)
                        {
                            _pending = result.Substring(end + eot.Length);
                            result = result.Remove(end).Trim();
                            break;
                        }
                        // timeoutSeconds is converted to milliseconds, and -1 waits forever. A
                        // timeout raises an exception that the catch below turns into Stop, so
                        // timing out closes the connection.
                        _stream.ReadTimeout = timeoutSeconds == -1 ? -1 : timeoutSeconds * 1000;
                        int bytesRead = _stream.Read(buffer, 0, BUFFER_SIZE);
                        // A zero-byte read means the remote side closed the connection.
                        if (bytesRead > 0)
                        {
                            result += new string(chars, 0, _decoder.GetChars(buffer, 0, bytesRead, chars, 0));
                        }
                        else
                        {
                            // Returning null after Stop tells callers the connection is gone;
                            // StartMonitor checks Connected before using the value.
                            Stop(false);
                            return null;
                        }
                    }
                    catch
                    {
                        Stop(false);
                        return null;
                    }
                
                }
                // If another thread stops the link while this one waits, the loop exits and the
                // unterminated text gathered so far is returned untrimmed.
                return result;
            }
            else
                return null;
        }
        /// <summary>
        /// Envia um sinal
        /// </summary>
        public void Write(string value, string code = null)
        {
            if (Connected)
            {
                // The code prefix goes on every piece, and "\r\n" is restored on all pieces but
                // the last, plus on the last when value ended with it. If Split gives ["a","b"]
                // for "a\r\nb" with code "200", the lines sent are "200 a\r\n" and "200 b".
                List<string> linhas = value.Split(END_LINE);

                try
                {
                    for (int i = 0; i < linhas.Count; i++)
                    {
                        string linha = linhas[i];
                        if ( !code.IsEmpty(true) )
                            linha = code + " " + linha;

                        if (i < linhas.Count - 1 || value.EndsWith(END_LINE))
                            linha = linha + END_LINE;

                        // Função de callback para envio da mensagem
                        byte[] msgBytes = Encoding.UTF8.GetBytes(linha);
                        
                        // The callback is invoked directly with the BeginWrite result, so EndWrite
                        // waits for each write to finish and lines go out one after another, in
                        // order.
                        AsyncCallback callback = new AsyncCallback(
                                delegate( IAsyncResult ar )
                                { 
                                    _stream.EndWrite(ar);
                                    _stream.Flush();
                                
                                });

                        // Envia
                        callback(_stream.BeginWrite(msgBytes, 0, msgBytes.Length, null, null));
                    }
                        
                }
                catch
                {
                    // Any send failure tears the link down before rethrowing to the caller.
                    Stop(false);
                    throw;                    
                }

            }
            else
            {
                // Writing on a closed link reports to the engine without echoing to the client,
                // then throws, so callers such as the authentication engine end up in their catch
                // blocks.
                _engine.OnSocketError(this, "Write: Conexão com o client não estabelecida", null, false);
                throw new Exception("Conexão com o client não estabelecida");
            }
        }
        public void WriteLine(string value, string code = null)
        {
            Write(value + END_LINE, code);
        }
        public void WriteOK(string value, string code = null)
        {
            // A code that IsEmpty(true) treats as empty falls back to the engine's CodeOK; the
            // other helpers fall back the same way to CodeError and CodeStatus.
            WriteLine(value, code.IsEmpty(true) ? _engine.CodeOK : code );
        }
        public void WriteError(string msg, Exception e = null, string code = null)
        {
            // An exception message is added on its own line, so both lines get the prefix. With
            // CodeError "ERR", WriteError("Falha", ex) where ex.Message is "x" sends "ERR Falha"
            // and "ERR x".
            WriteLine(msg + (e != null && !e.Message.IsEmpty(true) ? END_LINE + e.Message : ""), code.IsEmpty(true) ? _engine.CodeError : code);
        }
        public void WriteStatus(string value, string code = null)
        {
            // Unlike WriteLineStatus, this adds no line ending, so the client sees no terminator
            // unless value ends with "\r\n".
            Write(value, code.IsEmpty(true) ? _engine.CodeStatus : code);
        }
        public void WriteLineStatus(string value, string code = null)
        {
            WriteLine(value, code.IsEmpty(true) ? _engine.CodeStatus : code);
        }
        
        /// <summary>
        /// Waits, polling every 100 ms, while a previous command is still counted as running. The
        /// counter is incremented before the work and decremented in finally, so commands on this
        /// link are handled one at a time.
        /// </summary>
        private void ProcessCmd(string line)
        {
 	        // Aguarda se não terminou o comando anterior
            while (Connected && _lockCommandsCount > 0)
                Thread.Sleep(100);

            // Bloqueia até abaixo para o controle via ServerEngine.Commands
            _lockCommandsCount++;

            try
            {
                // Only a line exactly equal to DisconnectCommand closes the link, and it does so
                // without the disconnect notice.
                if(line.Equals(_engine.DisconnectCommand))
                {
                    Stop(false);
                    return;
                }

                // Split respeitando aspas
                string parameter = "";
                bool isString = false;
                
                string cmd  = null;

                List<string> _params  = new List<string>();

                for (int i = 0; i < line.Length; i++)
                {
                    char c = line[i];


                    // The first space ends the command word. Trace for put "my file" x: cmd
                    // becomes "put", the quotes collect "my file" with its space, and "x" is added
                    // at the end, giving params ["my file","x"].
                    if (cmd.IsEmpty(true) && c.Equals(' '))
                    {
                        cmd = parameter.Trim();
                        parameter = "";
                        continue;
                    }

                    if ( c.Equals('"') )
                        if (isString)
                        {
                            _params.Add(parameter.Trim());
                            parameter = "";
                            isString = false;
                        }  
                        else
                            isString = true;


                    else if (!isString && c.Equals(' '))
                    {
                        parameter = parameter.Trim();
                        if ( !parameter.IsEmpty(true)  )
                            _params.Add(parameter);
                        parameter = "";
                    }
                    else
                        parameter += c.ToString();
                }

                // Leftover text becomes the command if no space was seen, so "ls" gives cmd "ls"
                // and no params. An empty line leaves cmd null, which CallCommandMethod ignores.
                parameter = parameter.Trim();
                if (!parameter.IsEmpty(true))
                {
                    if (cmd.IsEmpty(true))
                        cmd = parameter;
                    else
                        _params.Add(parameter);
                }

                // Chama método/função
                _engine.CallCommandMethod(cmd, _params, this, line);
            }
            finally
            {
                _lockCommandsCount--;
            }
            
        }
        /// <summary>
        /// Synchronized locks on the instance, so Stop calls from the reader thread and from
        /// ServerEngine.Stop run one at a time. The second call sees _thread null and does nothing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public void Stop(bool showDisconnectMsg)
        {
            if (_thread!=null)
            {
                try
                {
                    // The notice is sent before the client and stream are closed, while writing is
                    // still possible.
                    if (showDisconnectMsg)
                        WriteLine("Conexão finalizada pelo servidor");

                    try
                    {
                        _tcpClient.Close();
                    }
                    finally
                    {
                        try
                        {
                            _stream.Close();
                        }
                        finally
                        {
                            _thread.Abort();
                        }
                    }
                }
                finally
                {
                    _thread = null;
                    _stream = null;
                    _tcpClient = null;                    
                    _lockCommandsCount = 0;
                    // Removing the link lets the while loop in ServerEngine.Stop advance to the
                    // next connection.
                    _engine.Connections.Remove(this);
                }
            }
        }
        /// <summary>
        /// Same as Stop, but it sends the disconnect notice by default.
        /// </summary>
        public void Disconnect(bool showDisconnectMsg = true)
        {
            Stop(showDisconnectMsg);
        }
    }
}
