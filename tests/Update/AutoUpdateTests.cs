/*
 * Checks the server's self-update by publishing a version file, a zip and the updater into a local
 * FTP server's folder, pointing the configuration's FTP address at that server, and reading the
 * main window's log after calling AutoUpdateService directly. Back-office changes go through
 * Gestor, and each one first registers an undo action in restaurar, which Dispose runs newest
 * first. Flows that end the process run in a child process that Programa builds from a copy of the
 * application folder. Dispositivo drives that process over TCP, and Terminar waits for it to exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Ionic.Zip;
using Market.Lib.Functions;
using Market.Vendas.Control;
using Market.Vendas.Engine;
using Market.Vendas.Model;
using Market.Vendas.Model.Entity;
using Market.Vendas.View;
using Tests.App;
using Xunit;

namespace Tests.Update
{
    /// <summary>
    /// Self-update (AutoUpdateService) against the stand-in update server: pyftpdlib on 127.0.0.1 with the user and
    /// password the code sends, serving web/server/versao.xml, MarketVendasServer.zip and the stand-in updater.
    /// ConfiguracaoXML.Update.FtpAddress points at it. Paths ending in Environment.Exit run the program in a child
    /// process (tests/Update/Host). Back-office values a test changes are put back in Dispose.
    /// </summary>
    [Collection("Servidor")]
    public class AutoUpdateTests : IDisposable
    {
        /// <summary>
        /// The fixture from the "Servidor" collection; its Pasta goes to
        /// ServiceStartTests.GoodConfiguration for the configuration persisted here and in the
        /// child program's database.
        /// </summary>
        private readonly ServidorFixture fixture;
        /// <summary>
        /// Each test instance gets its own FTP server, which Dispose stops.
        /// </summary>
        private readonly FtpServerFixture ftp = new FtpServerFixture("ftp-user", "<FTP_PASSWORD>");
        /// <summary>
        /// Set in the constructor to the FTP root's web/server folder; the update-command test also
        /// reads the published files back from here to compare bytes.
        /// </summary>
        private readonly string publicados;
        /// <summary>
        /// A unique temporary folder per instance for the child program's copy; Dispose deletes it
        /// and ignores failures, such as when no test created it.
        /// </summary>
        private readonly string pasta = Path.Combine(Path.GetTempPath(), "mvs-upd-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Parametro and GestorAntigo add undo actions here before they change the database.
        /// Running them newest first means two changes to one value restore the earliest original.
        /// </summary>
        private readonly List<Action> restaurar = new List<Action>();

        public AutoUpdateTests(ServidorFixture fixture)
        {
            this.fixture = fixture;
            ServiceStartTests.GoodConfiguration(fixture.Pasta).Persist();
            Manager.ClearCashConfiguracao();
            Manager.ConfiguracaoXML.Update.FtpAddress = ftp.Url + "/";
            publicados = Path.Combine(ftp.Root, "web", "server");
            // Default publication: version 64 with minimum script 6196. Tests override it by
            // calling Publicar again, which overwrites all three files.
            Publicar(64, 6196);
        }

        public void Dispose()
        {
            try
            {
                // Reversed in place so the undo actions run newest first; if one throws, the rest
                // are skipped, but the finally block still cleans up.
                restaurar.Reverse();
                foreach (Action a in restaurar)
                    a();
            }
            finally
            {
                ftp.Dispose();
                try { Directory.Delete(pasta, true); } catch { }
                // Removes a zip that a run inside this process may have downloaded next to the
                // tests; File.Delete does not throw when the file is missing.
                File.Delete(Util.AppDir + "MarketVendasServer.zip");
            }
        }

        /// <summary>versao.xml (VersaoXML's format), the zip and the built stand-in updater on the update server.</summary>
        private void Publicar(int versao, int scriptMinimo)
        {
            Directory.CreateDirectory(publicados);
            // Example: Publicar(63, 6196) writes VersionCode 63 and VersionName 1.0.63, which the
            // tests look for as "Versão remota: 63 (1.0.63)".
            File.WriteAllText(Path.Combine(publicados, "versao.xml"), "<VersaoXML><Server><VersionCode>" + versao
                + "</VersionCode><VersionName>1.0." + versao + "</VersionName><ScriptMinimoGestor>" + scriptMinimo
                + "</ScriptMinimoGestor></Server></VersaoXML>");
            using (ZipFile z = new ZipFile())
            {
                // The single entry's content is only the version text, so each version's zip has
                // different bytes; tests compare it and never run it.
                z.AddEntry("MarketVendasServer.exe", "versão " + versao);
                z.Save(Path.Combine(publicados, "MarketVendasServer.zip"));
            }
            // Overwrite is true because the constructor and a test both publish.
            File.Copy(Util.AppDir + "MarketVendasServerUpdate.exe", Path.Combine(publicados, "MarketVendasServerUpdate.exe"), true);
        }

        private static string Gestor(string sql, params object[] valores)
        {
            using (var conn = Manager.GetGestorConnectionNpgsql())
            using (var cmd = Manager.GetGestorCommand(conn))
            {
                cmd.CommandText = sql;
                for (int i = 0; i < valores.Length; i++)
                    cmd.Parameters.AddWithValue("p" + i, valores[i]);
                return Convert.ToString(cmd.ExecuteScalar());
            }
        }

        private void Parametro(string nome, string valor)
        {
            // nome is bound as @p0 and the value as @p1, which matches Gestor's positional naming.
            const string update = "update sistema.tb_parametro set vl_parametro = @p1 where nm_parametro = @p0";
            // The old value is read and its undo registered before the change, so Dispose restores
            // it even if the update itself fails.
            string antes = Gestor("select vl_parametro from sistema.tb_parametro where nm_parametro = @p0", nome);
            restaurar.Add(() => Gestor(update, nome, antes));
            Gestor(update, nome, valor);
        }

        /// <summary>The back office's scripts from 6196 on are removed, so its version is below the server's minimum.</summary>
        private void GestorAntigo()
        {
            // Deletes every version row from 6196 up in one statement and returns their numbers as
            // a comma list; for example, rows 6196 and 6200 give "6196,6200".
            string removidos = Gestor("with d as (delete from sistema.tb_sys_controle_versao where nr_versao_banco >= @p0 "
                + "returning nr_versao_banco) select string_agg(cast(nr_versao_banco as text), ',') from d", 6196);
            // The undo splits that list and re-inserts each number; on conflict do nothing skips
            // rows that already exist again.
            restaurar.Add(() => Gestor("insert into sistema.tb_sys_controle_versao select cast(v as int) "
                + "from unnest(string_to_array(@p0, ',')) v on conflict do nothing", removidos));
        }

        /// <summary>
        /// The log accumulates across calls unless a test clears it, so callers assert on
        /// substrings of the whole text.
        /// </summary>
        private static string Verificar()
        {
            AutoUpdateService.VerificarNovaVersaoServidor(false);
            return frmMain.Instance.tbLog.Text;
        }

        [Fact]
        public void NoNewerVersionLogsBothVersionsAndDownloadsNothing()
        {
            // The remote version equals the current version 63 that the assertions expect, so no
            // download happens.
            Publicar(63, 6196);
            string log = Verificar();
            Assert.Contains(" =>  Versão atual: 63 (", log);
            Assert.Contains(" => Versão remota: 63 (1.0.63)", log);
            Assert.Contains("Não há nova versão do aplicativo servidor", log);
            Assert.False(File.Exists(Util.AppDir + "versao.xml"));
            Assert.False(File.Exists(Util.AppDir + "MarketVendasServer.zip"));
        }

        [Theory]
        [InlineData("script", "ATUALIZE O MARKET GESTOR PARA PODER ATUALIZAR O SERVIDOR DE VENDAS")]
        [InlineData("manutencao", "A BASE DE DADOS DO MARKET GESTOR ENCONTRA-SE EM MANUTENÇÃO, TENTE NOVAMENTE MAIS TARDE")]
        public void BackOfficeNotReadyIsAlertedAndNothingIsDownloaded(string caso, string alerta)
        {
            // The "script" case raises the published minimum to 6201; the other case puts the
            // back-office into maintenance through its parameter.
            if (caso == "script")
                Publicar(64, 6201);
            else
                Parametro("BASE_EM_MANUTENCAO", "em manutenção");
            string log = Verificar();
            Assert.Contains("***** " + alerta + " *****", log);
            // The remote version is logged only in the script case, so the maintenance check stops
            // the run before versao.xml is read.
            Assert.Equal(caso == "script", log.Contains(" => Versão remota: 64 (1.0.64)"));
            Assert.Contains("Final do processo de atualização", log);
            Assert.False(File.Exists(Util.AppDir + "MarketVendasServer.zip"));
            // The running flag is cleared at the end of the run even after an alert.
            Assert.False(AutoUpdateService.ExecutandoAtualizacao);
        }

        [Fact]
        public void ACallWhileAnUpdateRunsIsIgnored()
        {
            // The flag is set by hand to simulate a run in progress. The finally block resets it
            // because the flag is static and later tests depend on it.
            AutoUpdateService.ExecutandoAtualizacao = true;
            try
            {
                AutoUpdateService.VerificarNovaVersaoServidor(false);
                AutoUpdateService.VerificarCompatibilidadeServidor(false);
                string log = frmMain.Instance.tbLog.Text;
                Assert.Contains("CHAMADA DO PROCESSO DE ATUALIZACAO IGNORADA POR JA HAVER UM EXECUÇÃO", log);
                Assert.Contains("CHAMADA DO PROCESSO DE COMPATIBILIDADE DO SERVIDOR IGNORADA", log);
                // The absence of "Obtendo" and "Verificando compatibilidade" shows that neither
                // method went past its guard.
                Assert.DoesNotContain("Obtendo", log);
                Assert.DoesNotContain("Verificando compatibilidade", log);
            }
            finally
            {
                AutoUpdateService.ExecutandoAtualizacao = false;
            }
        }

        [Fact]
        public void UnreachableUpdateServerIsLoggedAndTheRunEnds()
        {
            // FreePort gives a port where nothing listens, so the FTP connection fails.
            Manager.ConfiguracaoXML.Update.FtpAddress = "ftp://127.0.0.1:" + FtpServerFixture.FreePort() + "/";
            string log = Verificar();
            Assert.Contains("[ERROR] ERRO NO SERVIÇO DE VERIFICAR NOVA VERSÃO", log);
            Assert.Contains("ERRO NO SERVIÇO DE VERIFICAR NOVA VERSÃO", frmMain.Instance.tbErro.Text);
            Assert.False(AutoUpdateService.ExecutandoAtualizacao);
            Assert.False(File.Exists(Util.AppDir + "versao.xml"));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CompatibilityCheckPassesOrStartsTheUpdate(bool servidorAntigo)
        {
            Publicar(63, 6196);
            if (servidorAntigo)
                Parametro("MOVEL_NR_VERSAO_MINIMA_SERVIDOR", "64");
            // The log is cleared so the assertions see only this call's output.
            frmMain.Instance.tbLog.Text = "";
            AutoUpdateService.VerificarCompatibilidadeServidor(false);
            string log = frmMain.Instance.tbLog.Text;
            // the update run clears the log when it starts
            Assert.Equal(!servidorAntigo, log.Contains("***** Versão compativel *****"));
            Assert.Equal(servidorAntigo, log.Contains("Iniciando processo de atualização do servidor de vendas externas"));
            Assert.Equal(servidorAntigo, log.Contains(" => Versão remota: 63 (1.0.63)"));
        }

        /// <summary>
        /// Starts the program (the test host running its Main) from a copy of the tests' folder without the updater,
        /// with its own server database (configuration c and a device user) and MarketVendasServerConfig.xml
        /// pointing at the update server.
        /// </summary>
        private Process Programa(Configuracao c, StringBuilder saida)
        {
            Directory.CreateDirectory(pasta);
            // Only binaries and config files are copied, and the updater is left out, so its later
            // presence and bytes show that the program downloaded it.
            foreach (string f in Directory.GetFiles(Util.AppDir))
                if ((f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config")) && !f.EndsWith("MarketVendasServerUpdate.exe"))
                    File.Copy(f, Path.Combine(pasta, Path.GetFileName(f)));
            string db = Path.Combine(pasta, "MarketVendasServer.db3");
            // The copy's configuration points its database at the new file and its update address
            // at this instance's FTP server.
            File.WriteAllText(Path.Combine(pasta, "MarketVendasServerConfig.xml"), "<ConfiguracaoXML><Database><Path>" + db
                + "</Path></Database><Update><FtpAddress>" + ftp.Url + "/</FtpAddress></Update></ConfiguracaoXML>");
            // This process's database path is redirected so that Syncronize and the two Persist
            // calls build the child's database; the finally block puts the path back and clears
            // the cached configuration.
            string antes = Manager.ConfiguracaoXML.Database.Path;
            Manager.ConfiguracaoXML.Database.Path = db;
            try
            {
                ServerDatabaseStruct.Syncronize();
                c.Persist();
                new Usuario() { nm_usuario = "vendedor", ds_senha = "segredo", Novo = true }.Persist();
            }
            finally
            {
                Manager.ConfiguracaoXML.Database.Path = antes;
                Manager.ClearCashConfiguracao();
            }
            Process p = Display.Start("mono", "\"" + Path.Combine(pasta, "UpdateHost.exe") + "\"", 120);
            // Output arrives on another thread, so appends lock on the builder; the null Data at
            // end of stream adds an empty line.
            p.OutputDataReceived += (s, e) => { lock (saida) saida.AppendLine(e.Data); };
            p.BeginOutputReadLine();
            return p;
        }

        private static void Terminar(Process p, StringBuilder saida)
        {
            // Waits up to 60 seconds, calls Display.Stop either way, then waits without a limit so
            // ExitCode can be read. The assertion comes after cleanup so a hang fails with the
            // captured output.
            bool terminou = p.WaitForExit(60000);
            Display.Stop(p);
            p.WaitForExit();
            Assert.True(terminou, "the program did not end: " + saida);
            Assert.Equal(0, p.ExitCode);
        }

        /// <summary>A device logs in on the service and sends the command, each line after the last reply.</summary>
        private static string Dispositivo(int porta, string comando)
        {
            // Retries on SocketException every 100 ms, up to 301 attempts (about 30 seconds),
            // while the child starts listening; other exceptions propagate.
            for (int i = 0; ; i++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", porta))
                    using (StreamReader r = new StreamReader(client.GetStream()))
                    {
                        client.ReceiveTimeout = 30000;
                        StringBuilder respostas = new StringBuilder();
                        // Each row holds a line to send and the reply prefix that ends that step;
                        // for example, "user vendedor" waits for a line starting with "5000 ".
                        // Reading also stops at end of stream.
                        string[,] passos = { { "user vendedor", "5000 " }, { "pass segredo", "1101 " }, { comando, "5000 " } };
                        for (int j = 0; j < passos.GetLength(0); j++)
                        {
                            byte[] b = Encoding.ASCII.GetBytes(passos[j, 0] + "\n");
                            client.GetStream().Write(b, 0, b.Length);
                            string linha;
                            do
                                respostas.AppendLine(linha = r.ReadLine());
                            while (linha != null && !linha.StartsWith(passos[j, 1]));
                        }
                        return respostas.ToString();
                    }
                }
                catch (SocketException)
                {
                    if (i == 300) throw;
                    Thread.Sleep(100);
                }
            }
        }

        [Fact]
        public void UpdateCommandDownloadsTheNewVersionStopsTheServiceAndStartsTheUpdater()
        {
            Configuracao c = ServiceStartTests.GoodConfiguration(fixture.Pasta);
            StringBuilder saida = new StringBuilder();
            using (Process p = Programa(c, saida))
            {
                // A login reply of "1101 " shows that the password step was accepted before
                // "update" was sent.
                string respostas = Dispositivo(c.nr_porta_servidor, "update");
                Assert.Contains("1101 ", respostas);
                Terminar(p, saida);
            }
            string log = saida.ToString();
            Assert.Contains(" => Versão remota: 64 (1.0.64)", log);
            Assert.Contains("Parando serviço de vendas externas.....OK", log);
            Assert.Contains("Finalizando servidor e iniciando a atualização em 5 segundos", log);
            // Byte equality with the published files shows that the program downloaded both into
            // its own folder.
            Assert.Equal(File.ReadAllBytes(Path.Combine(publicados, "MarketVendasServer.zip")),
                File.ReadAllBytes(Path.Combine(pasta, "MarketVendasServer.zip")));
            Assert.Equal(File.ReadAllBytes(Path.Combine(publicados, "MarketVendasServerUpdate.exe")),
                File.ReadAllBytes(Path.Combine(pasta, "MarketVendasServerUpdate.exe")));
            string updaterLog = Path.Combine(pasta, "MarketVendasServerUpdate.log");
            // The updater runs on its own after the program exits, so its log is polled up to 100
            // times 100 ms, about 10 seconds.
            for (int i = 0; i < 100 && !File.Exists(updaterLog); i++)
                Thread.Sleep(100);
            Assert.Contains(" iniciado", File.ReadAllText(updaterLog));
        }

        [Fact]
        public void BackOfficeTooOldAtStartShowsTheMessageAndEnds()
        {
            // The removed scripts leave the back-office below the server's minimum. The
            // "MessageBox:" line comes from the host closing the dialog and printing its caption.
            GestorAntigo();
            StringBuilder saida = new StringBuilder();
            using (Process p = Programa(ServiceStartTests.GoodConfiguration(fixture.Pasta), saida))
                Terminar(p, saida);
            string log = saida.ToString();
            Assert.Contains("Versão Atual do Market Gestor não é suportada pelo servidor de vendas externo.", log);
            Assert.Contains("MessageBox: Versão inválida", log);
        }
    }
}
