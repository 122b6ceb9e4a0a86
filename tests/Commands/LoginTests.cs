/*
 * Checks the server's login replies, the gate that runs before each command and refuses with a
 * notice and a disconnect, and the update, unknown and quit commands. Entrar drives a raw session
 * through user and pass. Recusado logs in, sends ftp_config and returns the notice sent before the
 * session closed. The gate test changes shared server state (maintenance and minimum-version
 * parameters, database version rows, cached configuration), and its finally block puts that state
 * back so later tests in the collection meet a working server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Market.Lib.Functions;
using Market.Vendas.Control;
using Market.Vendas.Engine;
using Xunit;

namespace Tests.Commands
{
    /// <summary>Login, the gate before every command, update, an unknown command and quit.</summary>
    [Collection("Comandos")]
    public class LoginTests
    {
        private readonly ComandosFixture f;

        public LoginTests(ComandosFixture f)
        {
            this.f = f;
        }

        /// <summary>
        /// The first line after the password must be the 5000 OK that acknowledges it, and only the
        /// lines after it are returned. The session must have ended before returning, whether the
        /// server closed it or the quit did.
        /// </summary>
        private List<string> Entrar(string user, string pass)
        {
            using (Movel m = new Movel(f.Porta))
            {
                m.Ate("1000 Favor");
                m.Enviar("user " + user);
                m.Ate("5000 OK");
                m.Enviar("pass " + pass);
                List<string> linhas = m.Ate("1000 Bem vindo");
                if (!m.Encerrado) m.Comando("quit", null);
                Assert.True(m.Encerrado);
                Assert.Equal("5000 OK", linhas[0]);
                return linhas.GetRange(1, linhas.Count - 1);
            }
        }

        [Fact]
        public void LoginKnownUserWithThePasswordInAnyCase()
        {
            // The name goes in upper case and the password in lower case; both are accepted, and
            // the welcome repeats the name as sent.
            List<string> linhas = Entrar(ComandosFixture.Usuario.ToUpper(), ComandosFixture.Senha.ToLower());
            Assert.Equal(new[] { "1101 Autenficado", "1000 Bem vindo " + ComandosFixture.Usuario.ToUpper() + "!" }, linhas);
        }

        [Fact]
        public void OneWrongPasswordEndsTheSessionAndBlankNamesAreRefusedWithoutALookUp()
        {
            // The server allows a single attempt, so one wrong password gives the failure line and
            // then the limit line.
            List<string> linhas = Entrar(ComandosFixture.Usuario, "errada");
            Assert.Equal("1100 Erro de autentificação, dados incorretos. Tentativa (1 de 1)", linhas[0]);
            Assert.Equal("1100 Erro de autentificação, número máximo de tentativas excedidas", linhas[1]);
            Assert.DoesNotContain(linhas, l => l.StartsWith("1101"));

            // The server database holds a user " " with password " ": only a look-up would let it in.
            linhas = Entrar("\" \"", "\" \"");
            Assert.StartsWith("1100 Erro de autentificação, dados incorretos", linhas[0]);
            Assert.DoesNotContain(linhas, l => l.StartsWith("1101"));
        }

        /// <summary>
        /// Joins the lines with '\n' so a notice spanning several lines can be matched whole. The
        /// session must be closed afterwards, with no 200 line sent.
        /// </summary>
        private string Recusado()
        {
            using (Movel m = f.Login())
            {
                string texto = string.Join("\n", m.Comando("ftp_config", null));
                Assert.True(m.Encerrado);
                Assert.DoesNotContain("200 ", texto);
                return texto;
            }
        }

        /// <summary>Waits for the update check that the command started (it deletes versao.xml first) to end.</summary>
        private static void VerificacaoDeVersao()
        {
            // Polls every 100 ms for at most 300 rounds (30 seconds) until versao.xml is gone and
            // no update is running; the asserts fail if the limit came first.
            for (int i = 0; i < 300 && (File.Exists(Util.AppDir + "versao.xml") || AutoUpdateService.ExecutandoAtualizacao); i++)
                Thread.Sleep(100);
            Assert.False(File.Exists(Util.AppDir + "versao.xml"));
            Assert.False(AutoUpdateService.ExecutandoAtualizacao);
        }

        [Fact]
        public void GateGivesItsNoticeAndDisconnects()
        {
            try
            {
                ComandosFixture.Parametro("BASE_EM_MANUTENCAO", "Backup");
                Assert.Contains("O MARKET GESTOR ESTA EM MANUTENÇÃO NO MOMENTO", Recusado());
                ComandosFixture.Parametro("BASE_EM_MANUTENCAO", "");

                // An empty versao.xml acts as a marker: its deletion by the update check shows
                // that the check ran.
                File.WriteAllText(Util.AppDir + "versao.xml", "");
                // 64 is above what this server accepts, so the gate enters update mode and starts
                // the check.
                ComandosFixture.Parametro("MOVEL_NR_VERSAO_MINIMA_SERVIDOR", "64");
                Assert.Contains("O SERVIDOR DE VENDAS ENTROU EM MODO DE ATUALIZAÇÃO", Recusado());
                VerificacaoDeVersao();
                ComandosFixture.Parametro("MOVEL_NR_VERSAO_MINIMA_SERVIDOR", "63");

                // Removing every script row above 6195 makes the database too old; putting 6196
                // back is enough to pass.
                ComandosFixture.Pg("delete from sistema.tb_sys_controle_versao where nr_versao_banco > 6195");
                Assert.Contains("A VERSÃO ATUAL DO MARKET GESTOR NÃO É SUPORTADA", Recusado());
                ComandosFixture.Pg("insert into sistema.tb_sys_controle_versao values (6196)");

                // Only the cached configuration is changed, and clearing the cache afterwards
                // restores it.
                Manager.Configuracao.nm_usuario_ftp = "";
                Assert.Contains("CONFIGURAÇÕES INCORRETAS NO SERVIDOR\n   Configurações de FTP incompletas!", Recusado());

                // Passing every check at their bounds (version 63, script 6196), the command runs.
                Manager.ClearCashConfiguracao();
                using (Movel m = f.Login())
                    Assert.Contains("290 Configurações de FTP enviadas", m.Comando("ftp_config", "290"));
            }
            finally
            {
                Manager.ClearCashConfiguracao();
                ComandosFixture.Parametro("BASE_EM_MANUTENCAO", "");
                ComandosFixture.Parametro("MOVEL_NR_VERSAO_MINIMA_SERVIDOR", "60");
                // 'on conflict do nothing' lets the rows go back whether or not the test removed
                // them.
                ComandosFixture.Pg("insert into sistema.tb_sys_controle_versao values (6196), (6200) on conflict do nothing");
            }
        }

        [Fact]
        public void UpdateStartsTheUpdateCheckAndAnswersOK()
        {
            File.WriteAllText(Util.AppDir + "versao.xml", "");
            using (Movel m = f.Login())
            {
                Assert.Equal(new[] { "5000 OK" }, m.Comando("update", "5000"));
                VerificacaoDeVersao();
            }
        }

        [Fact]
        public void UnknownCommandAndQuit()
        {
            using (Movel m = f.Login())
            {
                // The reply echoes the whole line, quotes included.
                Assert.Equal(new[] { "1500 Comando desconhecido: vender 1 \"dois tres\"" }, m.Comando("vender 1 \"dois tres\"", "1500"));
                // quit gets no reply line; the session just ends.
                Assert.Empty(m.Comando("quit", null));
                Assert.True(m.Encerrado);
            }
        }
    }
}
