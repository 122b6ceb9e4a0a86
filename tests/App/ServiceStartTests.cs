/*
 * Checks that the service starts listening on the configured port when the configuration is valid.
 * It also checks that each kind of bad configuration leaves the service down, with its error
 * written to the main window's log. Start saves a configuration, clears the cached one, empties
 * tbLog and starts the services, then returns whatever was logged. Welcome connects, reads the
 * greeting line and sends a refused login so the server closes the session. Each test stops the
 * services in a finally block, because the service and the window are shared static state.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Market.Vendas.Control;
using Market.Vendas.Engine;
using Market.Vendas.Model.Entity;
using Market.Vendas.View;
using Xunit;

namespace Tests.App
{
    [Collection("Servidor")]
    public class ServiceStartTests
    {
        private readonly ServidorFixture fixture;

        public ServiceStartTests(ServidorFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>A configuration that starts the service on a free port against the stand-in back office.</summary>
        public static Configuracao GoodConfiguration(string ftpFolder)
        {
            // Only the service port is picked afresh on each call. Every other field is fixed, so
            // each failure case below changes exactly one field.
            return new Configuracao()
            {
                nr_porta_servidor = FtpServerFixture.FreePort(), ds_endereco_ftp_local = "127.0.0.1", ds_endereco_ftp_externo = "127.0.0.1",
                nr_porta_ftp = 2121, nm_usuario_ftp = "movel", ds_senha_ftp = "movel", ds_root_folder_ftp = "/",
                ds_root_folder_ftp_local = ftpFolder, ds_servidor_banco = "127.0.0.1", nm_banco = "gestor",
                nr_porta_banco = 5432, nm_usuario_banco = "market", ds_senha_banco = "market"
            };
        }

        private string Start(Configuracao c)
        {
            // The configuration is saved before the cached copy is cleared, so the start reads the
            // values just written rather than those of an earlier test.
            c.Persist();
            Manager.ClearCashConfiguracao();
            // Emptied so that the returned text holds only what this start logged.
            frmMain.Instance.tbLog.Text = "";
            try
            {
                ServiceManager.InicializarServicos(false);
                return frmMain.Instance.tbLog.Text;
            }
            catch
            {
                // Stops whatever this attempt left running before rethrowing, so the next test's
                // start does not find it still there.
                ServiceManager.FinalizarServicos();
                throw;
            }
        }

        private static string Welcome(int port)
        {
            // Makes up to 21 attempts (i from 0 to 20) with 100 ms between them, about 2 s in all.
            // Returning null means nothing accepted the connection, which the tests read as the
            // service being down.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", port))
                    using (StreamReader r = new StreamReader(client.GetStream()))
                    {
                        // Bounds each blocking read below at 10 s, so a server that never closes
                        // fails the test instead of hanging it.
                        client.ReceiveTimeout = 10000;
                        string welcome = r.ReadLine();
                        // a refused login ends the session on the server's side
                        byte[] login = System.Text.Encoding.ASCII.GetBytes("user nobody\npass nobody\n");
                        client.GetStream().Write(login, 0, login.Length);
                        // Returns only once the server has closed the connection after the refused
                        // login.
                        r.ReadToEnd();
                        // let the session finish on the server before the test stops it
                        Thread.Sleep(500);
                        return welcome;
                    }
                }
                catch (SocketException)
                {
                    if (i == 20) return null;
                    Thread.Sleep(100);
                }
            }
        }

        [Fact]
        public void ServiceStartsOnTheConfiguredPort()
        {
            Configuracao c = GoodConfiguration(fixture.Pasta);
            try
            {
                string log = Start(c);
                Assert.DoesNotContain("[ERROR]", log);
                // The greeting must begin with code 1000 followed by a space.
                Assert.StartsWith("1000 ", Welcome(c.nr_porta_servidor));
            }
            finally
            {
                ServiceManager.FinalizarServicos();
            }
            // Placed after the finally block so that it checks the stop itself: the port must now
            // refuse connections.
            Assert.Null(Welcome(c.nr_porta_servidor));
        }

        [Theory]
        [InlineData("porta", "A porta do servidor deve ser maior ou igual a 1024!")]
        [InlineData("ftp", "Configurações de FTP incompletas!")]
        [InlineData("gestor", "")]
        public void ServiceStaysDownWithTheErrorLogged(string caso, string erro)
        {
            Configuracao c = GoodConfiguration(fixture.Pasta);
            // Keeps the valid port. In the "porta" case the configured port becomes 1023 and that
            // port is probed; in every other case the valid port must stay closed.
            int port = c.nr_porta_servidor;
            if (caso == "porta") c.nr_porta_servidor = 1023;
            if (caso == "ftp") c.nm_usuario_ftp = "";
            // A freshly picked free port has nothing listening, so the database connection fails.
            // The expected text is empty, and Contains with "" always passes, so only the general
            // failure line is really checked.
            if (caso == "gestor") c.nr_porta_banco = FtpServerFixture.FreePort();
            try
            {
                string log = Start(c);
                Assert.Contains("NÃO É POSSIVEL INICIAR O SEVIÇO DE VENDAS EXTERNAS", log);
                Assert.Contains(erro, log);
                Assert.Null(Welcome(caso == "porta" ? c.nr_porta_servidor : port));
            }
            finally
            {
                ServiceManager.FinalizarServicos();
            }
        }
    }
}
