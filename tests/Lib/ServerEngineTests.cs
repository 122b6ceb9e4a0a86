/*
 * Runs a ServerEngine on a free local port with fixed status codes and one command, 'cmd', which
 * records its raw line and answers OK with its parameters joined by '|'. Each test talks to the
 * engine over a plain TcpClient, reading UTF-8 lines. xunit builds a new instance for each test,
 * so every test gets its own engine. Login must set authentication before Connect, Connect must
 * come before Say, and Dispose closes the client and stops the engine if it is still active.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Market.Lib.Socket;
using Xunit;

namespace Tests.Lib
{
    public class ServerEngineTests : IDisposable
    {
        private readonly ServerEngine engine;
        private TcpClient client;
        private StreamReader reader;
        private string loggedUser;
        private string rawCommand;

        public ServerEngineTests()
        {
            engine = new ServerEngine(FtpServerFixture.FreePort());
            engine.CodeOK = "5000";
            engine.CodeError = "1500";
            engine.CodeStatus = "1000";
            engine.CodeLoginOK = "1101";
            engine.CodeInvalidLogin = "1100";
            // Each line of the welcome is sent on its own, prefixed with the status code, as
            // Connect checks.
            engine.WelcomeMessage = "Bem vindo\r\nFavor autentifique-se";
            engine.Commands["cmd"] = (link, cmd, ps, raw) =>
            {
                rawCommand = raw;
                link.WriteOK("feito " + string.Join("|", ps));
            };
            engine.Start();
        }

        public void Dispose()
        {
            if (client != null)
                client.Close();
            if (engine.Active)
                engine.Stop();
        }

        private void Login(int maxErrors)
        {
            SimpleServerAuthentificationParams auth = new SimpleServerAuthentificationParams();
            auth.MaxErrors = maxErrors;
            // Only ana with password s3 passes; LoginCheck always agrees, so this method alone
            // decides.
            auth.CheckAuthentificationMethod = values => auth.GetUserName(values) == "ana" && auth.GetPassword(values) == "s3";
            engine.Authentification = auth;
            engine.LoginCheck = (user, pass) => true;
            engine.OnClientLoginOK = link => loggedUser = link.UserName;
        }

        // Conecta e confere a mensagem inicial, uma linha por linha da mensagem, no código de status
        private void Connect()
        {
            // Retries every 50 ms for up to 10 seconds while the listener starts, closing each
            // failed client; after the limit the SocketException is rethrown.
            for (DateTime limit = DateTime.Now.AddSeconds(10); ; Thread.Sleep(50))
            {
                client = new TcpClient();
                try
                {
                    client.Connect("127.0.0.1", engine.Port);
                    break;
                }
                catch (SocketException)
                {
                    client.Close();
                    if (DateTime.Now > limit)
                        throw;
                }
            }
            // With a 10-second receive timeout, a missing line fails the test instead of hanging,
            // and AssertClosedByServer can tell a timeout apart from a closed connection.
            client.ReceiveTimeout = 10000;
            reader = new StreamReader(client.GetStream(), Encoding.UTF8);
            Assert.Equal("1000 Bem vindo", reader.ReadLine());
            Assert.Equal("1000 Favor autentifique-se", reader.ReadLine());
        }

        private void Send(string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
            client.GetStream().Write(bytes, 0, bytes.Length);
        }

        // Envia uma linha e devolve a primeira linha da resposta
        private string Say(string line)
        {
            Send(line);
            return reader.ReadLine();
        }

        // Confere a última linha, o fim da conexão (EOF ou reset, nunca timeout) e a saída do client da engine
        private void AssertClosedByServer(string lastLine)
        {
            if (lastLine != null)
                Assert.Equal(lastLine, reader.ReadLine());
            string rest;
            try
            {
                // A clean close gives null and a reset raises an IOException that counts as closed
                // too; a timeout is not caught and fails the test.
                rest = reader.ReadLine();
            }
            catch (IOException e) when (!(e.InnerException is SocketException && ((SocketException)e.InnerException).SocketErrorCode == SocketError.TimedOut))
            {
                rest = null;
            }
            Assert.Null(rest);
            // The engine may drop the connection from its list after the socket closes, so this
            // waits up to 100 × 50 ms = 5 seconds.
            for (int i = 0; i < 100 && engine.Connections.Count > 0; i++)
                Thread.Sleep(50);
            Assert.Empty(engine.Connections);
        }

        [Fact]
        public void LoginCommandsAndQuit()
        {
            // With MaxErrors 2, the first wrong password is attempt 1 of 2 and the session goes
            // on.
            Login(2);
            Connect();
            Assert.Equal("5000 OK", Say("user ana"));
            Assert.Equal("5000 OK", Say("pass errada"));
            Assert.Equal("1100 Erro de autentificação, dados incorretos. Tentativa (1 de 2)", reader.ReadLine());
            Assert.Equal("5000 OK", Say("user ana"));
            Assert.Equal("5000 OK", Say("pass s3"));
            Assert.Equal("1101 Autenficado", reader.ReadLine());
            Assert.Equal("1000 Bem vindo ana!", reader.ReadLine());
            Assert.Equal("ana", loggedUser);

            // The quoted 'b c' arrives as one parameter, while the raw line keeps its quotes.
            Assert.Equal("5000 feito a|b c", Say("cmd a \"b c\""));
            Assert.Equal("cmd a \"b c\"", rawCommand);
            Assert.Equal("1500 Comando desconhecido: nada x \"y z\"", Say("nada x \"y z\""));

            // Two commands in one write, and a UTF-8 character split between two writes.
            Assert.Equal("5000 feito ação", Say("cmd ação\ncmd b"));
            Assert.Equal("5000 feito b", reader.ReadLine());
            byte[] split = Encoding.UTF8.GetBytes("cmd é\n");
            // 'cmd é\n' is 7 bytes because é takes two and 'cmd ' takes 4, so writing 5 bytes
            // stops halfway through é; the pause lets the two halves arrive in separate reads.
            client.GetStream().Write(split, 0, 5);
            Thread.Sleep(300);
            client.GetStream().Write(split, 5, split.Length - 5);
            Assert.Equal("5000 feito é", reader.ReadLine());
            Send("quit");
            AssertClosedByServer(null);
        }

        [Fact]
        public void UnknownCommandDuringLoginEndsSession()
        {
            Login(3);
            Connect();
            Assert.Equal("5000 OK", Say("user ana"));
            // A registered command sent before authentication is refused and ends the session,
            // even though MaxErrors 3 leaves attempts; its handler never runs.
            Assert.Equal("1100 Erro de autentificação, comando ou quantidade de parâmetros inválidos", Say("cmd a"));
            AssertClosedByServer("Conexão finalizada pelo servidor");
            Assert.Null(loggedUser);
            Assert.Null(rawCommand);
        }

        [Fact]
        public void ReachingMaxErrorsEndsSession()
        {
            Login(1);
            Connect();
            Assert.Equal("5000 OK", Say("user ana"));
            Assert.Equal("5000 OK", Say("pass errada"));
            Assert.Equal("1100 Erro de autentificação, dados incorretos. Tentativa (1 de 1)", reader.ReadLine());
            // With MaxErrors 1, the first failure already reaches the limit.
            Assert.Equal("1100 Erro de autentificação, número máximo de tentativas excedidas", reader.ReadLine());
            AssertClosedByServer("Conexão finalizada pelo servidor");
            Assert.Null(loggedUser);
        }

        [Fact]
        public void StopClosesClientsAndListener()
        {
            // There is no Login here: the connection counts in Connections before any
            // authentication.
            Connect();
            Assert.Single(engine.Connections);
            engine.Stop();
            Assert.False(engine.Active);
            AssertClosedByServer("Conexão finalizada pelo servidor");
            // After Stop the listener no longer accepts, so a new connection is refused.
            Assert.Throws<SocketException>(() => new TcpClient().Connect("127.0.0.1", engine.Port));
        }
    }
}
