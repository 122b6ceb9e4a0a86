/*
 * Checks an FTP server for a newer build of this sales server and, when one exists and the
 * database script version allows it, downloads the update package and the updater program, stops
 * the running services, starts the updater and exits the process. VerificarCompatibilidadeServidor
 * compares this build with the minimum version loaded through GestorInfo and either runs that
 * update path or closes the application when the database script is too old.
 * IniciarProcesseMonitoramentoNovaVersao runs a low-priority background loop that repeats the
 * update check every 30 minutes until PararProcessoMonitoramentoNovaVersao aborts it. The static
 * ExecutandoAtualizacao flag is shared by these paths so a check is skipped while an update run is
 * in progress, and all progress goes through LogManager.
 */
using Market.Lib.Functions;
using Market.Lib.Persistence.XML;
using Market.Lib.Socket.Ftp;
using Market.Vendas.Control;
using Market.Vendas.Model;
using Market.Vendas.View;
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace Market.Vendas.Engine
{
    public static class AutoUpdateService
    {
        /// <summary>
        /// Background monitoring thread; null means no loop is running, and
        /// IniciarProcesseMonitoramentoNovaVersao uses it both to decide whether to start the
        /// thread and, inside that thread, to keep looping.
        /// </summary>
        private static Thread monitoramentoNovaVersao;
        /// <summary>
        /// True only while VerificarNovaVersaoServidor is inside its update run; it is reset in
        /// that method's finally block, and the other entry points read it to skip their work.
        /// </summary>
        public static bool ExecutandoAtualizacao = false;

        /// <summary>
        /// With criarNovaThread true the method calls itself with false on a new thread and returns
        /// at once, so the caller is not held up by the FTP downloads; with false everything runs
        /// on the calling thread.
        /// </summary>
        public static void VerificarNovaVersaoServidor(bool criarNovaThread)
        {
            if (criarNovaThread)
            {
                new Thread(() => VerificarNovaVersaoServidor(false)).Start();
                return;
            }

            if (LogManager.PodeAdiconarLog())
                LogManager.ClearLog();

            // A second call arriving during a run only logs the skip and returns, before the flag
            // is touched, so the running call keeps ownership of it.
            if (ExecutandoAtualizacao)
            {
                LogManager.LogLine("CHAMADA DO PROCESSO DE ATUALIZACAO IGNORADA POR JA HAVER UM EXECUÇÃO");
                return;
            }

            try
            {
                LogManager.LogLine("Iniciando processo de atualização do servidor de vendas externas");

                ExecutandoAtualizacao = true;

                try
                {
                    // Load must succeed before Is_base_manutencao and Nr_versao_banco are read
                    // below; a false result only logs a message.
                    if (Market.Vendas.Control.GestorInfo.Load())
                    {
                        if (Market.Vendas.Control.GestorInfo.Is_base_manutencao)
                        {
                            LogManager.LogAlert("A BASE DE DADOS DO MARKET GESTOR ENCONTRA-SE EM MANUTENÇÃO, TENTE NOVAMENTE MAIS TARDE");
                            // Returning here still passes through the finally block, so the flag
                            // is reset.
                            return;
                        }


                        string filePath = Util.AppDir + "versao.xml";

                        // Any old descriptor is removed first, because success of the download is
                        // judged only by File.Exists afterwards; a leftover copy would otherwise
                        // look like a fresh download.
                        if (File.Exists(filePath))
                        {
                            LogManager.Log("Apagando 'versao.xml'.....");
                            File.Delete(filePath);
                            LogManager.LogLine("OK");
                        }

                        // The same client is reused for the descriptor, the update package and the
                        // updater program.
                        SimpleFtpClient ftp = new SimpleFtpClient(Manager.ConfiguracaoXML.Update.FtpAddress, "ftp-user", "<FTP_PASSWORD>");                    

                        LogManager.Log("Obtendo arquivo remoto de versões.....");
                        ftp.Download("web/server/versao.xml", filePath);

                        if (File.Exists(filePath))
                        {
                            LogManager.LogLine("OK");

                            VersaoXML versao = XMLSerializer.Deserialize<VersaoXML>(filePath);

                            // PadRight(15) aligns the script column with the remote line; for
                            // example "12 (1.2.0)" is 10 characters and gets 5 trailing spaces.
                            LogManager.LogLine(
                                " =>  Versão atual: " 
                                + (Const.VERSION_CODE 
                                + " (" 
                                + Const.VERSION_NAME 
                                + ")").PadRight(15)                            
                                + " Script mínimo do Market Gestor: " 
                                + Const.GESTOR_VERSAO_SCRIPT_MINIMO
                            );

                            LogManager.LogLine(
                                " => Versão remota: "
                                + (versao.Server.VersionCode
                                + " ("
                                + versao.Server.VersionName
                                + ")").PadRight(15)
                                + "                                 "
                                + versao.Server.ScriptMinimoGestor
                            );

                            // The descriptor is deleted once parsed, so the next run always starts
                            // without it.
                            File.Delete(filePath);

                            // Only a strictly greater remote VersionCode starts an update; an
                            // equal or lower code just logs that there is no new version.
                            if (versao.Server.VersionCode > Const.VERSION_CODE)
                            {
                                // For example, a database at script 40 with a remote
                                // ScriptMinimoGestor of 42 logs the alert and stops before
                                // anything is downloaded.
                                if (Market.Vendas.Control.GestorInfo.Nr_versao_banco < versao.Server.ScriptMinimoGestor)
                                {
                                    LogManager.LogAlert("ATUALIZE O MARKET GESTOR PARA PODER ATUALIZAR O SERVIDOR DE VENDAS");
                                    return;
                                }


                                string updateZip = Market.Lib.Functions.Util.AppDir + "MarketVendasServer.zip";

                                // Same delete-then-download pattern as the descriptor, so
                                // File.Exists below reflects only this run's download.
                                if (File.Exists(updateZip))
                                {
                                    LogManager.Log("Apagando 'MarketVendasServer.zip'.....");
                                    File.Delete(updateZip);
                                    LogManager.LogLine("OK");
                                }

                                LogManager.Log("Obtendo arquivo de atualização.....");
                                ftp.Download("web/server/MarketVendasServer.zip", updateZip);


                                if (File.Exists(updateZip))
                                {
                                    LogManager.LogLine("OK");

                                    string updaterPath = Market.Lib.Functions.Util.AppDir + "MarketVendasServerUpdate.exe";

                                    if (File.Exists(updaterPath))
                                    {
                                        LogManager.Log("Apagando 'MarketVendasServerUpdate.exe'......");
                                        File.Delete(updaterPath);
                                        LogManager.LogLine("OK");
                                    }

                                    LogManager.Log("Obtendo programa atualizador.....");
                                    ftp.Download("web/server/MarketVendasServerUpdate.exe", updaterPath);

                                    if (File.Exists(updaterPath))
                                    {
                                        LogManager.LogLine("OK");

                                        // Running services are stopped before the updater is
                                        // started, and only when ServicosExecutando reports them
                                        // active.
                                        if (Market.Vendas.Engine.ServiceManager.ServicosExecutando())
                                        {
                                            LogManager.Log("Parando serviço de vendas externas.....");
                                            Market.Vendas.Engine.ServiceManager.FinalizarServicos();
                                            LogManager.LogLine("OK");
                                        }

                                        LogManager.LogLine("Finalizando servidor e iniciando a atualização em 5 segundos");
                                        Thread.Sleep(5000);

                                        // The updater runs as a separate process; this process
                                        // then ends through Environment.Exit(0).
                                        System.Diagnostics.Process.Start(updaterPath);

                                        if (frmMain.Instance != null)
                                        {
                                            // Failures while shutting down the form are swallowed
                                            // so that Environment.Exit is still reached.
                                            try
                                            {
                                                frmMain.Instance.FinalizeServer();
                                                frmMain.Instance.notifyIcon.Visible = false;
                                            }
                                            catch { }
                                        }

                                        Environment.Exit(0);
                                    }
                                    else
                                        LogManager.LogLine("Falhou");
                                }
                                else
                                    LogManager.LogLine("Falhou");
                            }
                            else
                                LogManager.LogLine("Não há nova versão do aplicativo servidor");
                        }
                        else
                            LogManager.LogLine("Falhou");
                    }
                    else
                    {
                        LogManager.LogLine("Não foi possivel carregar as informações sobre o Market Gestor");
                    }
                }
                finally
                {
                    // Runs on every exit from the inner try, including the early returns and
                    // exceptions, so the flag never stays set after a failed run.
                    ExecutandoAtualizacao = false;
                    LogManager.LogLine("Final do processo de atualização");
                    LogManager.LogLine("");
                }

            }
            catch (Exception e)
            {
                // Exceptions are reported in both the log and the error box, but only while the
                // main form can be written to.
                if (LogManager.PodeAdiconarLog())
                {
                    LogManager.LogError("ERRO NO SERVIÇO DE VERIFICAR NOVA VERSÃO\r\n" + (e == null ? "ERRO INESPERADO" : e.Message), null);

                    frmMain.Instance.tbErro.Text = "ERRO NO SERVIÇO DE VERIFICAR NOVA VERSÃO\r\n" + (e == null ? "ERRO INESPERADO" : e.Message);
                }
            }
        }

        /// <summary>
        /// Uses the same thread pattern as VerificarNovaVersaoServidor; it never sets
        /// ExecutandoAtualizacao itself, but the update it may start does.
        /// </summary>
        public static void VerificarCompatibilidadeServidor(bool criarNovaThread)
        {
            if (criarNovaThread)
            {
                new Thread(() => VerificarCompatibilidadeServidor(false)).Start();
                return;
            }

            if (ExecutandoAtualizacao)
            {
                LogManager.LogLine("CHAMADA DO PROCESSO DE COMPATIBILIDADE DO SERVIDOR IGNORADA POR HAVER UMA ATUALIZAÇÃO EXECUÇÃO");
                return;
            }

            LogManager.LogLine("Verificando compatibilidade do servidor de vendas com a estrutura atual do Market Gestor");

            try
            {
                // A false result or an exception from Load ends the check without comparing any
                // versions.
                if (!Market.Vendas.Control.GestorInfo.Load())
                {
                    LogManager.LogLine("Não foi possivel carregar as informações sobre o Market Gestor");
                    return;
                }
            }
            catch (Exception e)
            {
                LogManager.LogError("Erro ao carregar informações sobre o Market Gestor", e);
                return;
            }

            string msgScriptAtual = "Script atual do Gestor: " + Market.Vendas.Control.GestorInfo.Nr_versao_banco;
            string msgScriptNecessario = "Script necessário: " + Const.GESTOR_VERSAO_SCRIPT_MINIMO;

            LogManager.LogLine(" =>       Versão atual: " + Const.VERSION_CODE + " (" + Const.VERSION_NAME + ")    Script mínimo: " + Const.GESTOR_VERSAO_SCRIPT_MINIMO);
            LogManager.LogLine(" => Versão requisitada: " + Market.Vendas.Control.GestorInfo.Nr_versao_servidor_minimo + " (" + Market.Vendas.Control.GestorInfo.Nm_versao_servidor_minimo + ")     Script atual: " + Market.Vendas.Control.GestorInfo.Nr_versao_banco);

            // For example, a VERSION_CODE of 10 against a required minimum of 12 runs the full
            // update synchronously on this thread.
            if (Const.VERSION_CODE < Market.Vendas.Control.GestorInfo.Nr_versao_servidor_minimo)
            {
                LogManager.LogAlert("VERSÃO ATUAL DO SERVIDOR DE VENDAS NÃO É MAIS SUPORTADA PELO MARKET GESTOR, INICIANDO ATUALIZAÇÃO");

                VerificarNovaVersaoServidor(false);

                LogManager.LogLine("");
            }
            else
            {
                // This build is recent enough, but the database script is below what this build
                // needs, so the application cannot continue.
                if (Market.Vendas.Control.GestorInfo.Nr_versao_banco < Const.GESTOR_VERSAO_SCRIPT_MINIMO)
                {
                    string msg = "Versão Atual do Market Gestor não é suportada pelo servidor de vendas externo. Atualize o Market Gestor para continuar.";

                    LogManager.LogAlert(msg, true);
                    LogManager.LogLine("");

                    // MessageBox.Show blocks this thread until the user closes it, and only then
                    // does the process exit.
                    MessageBox.Show(msg + "\r\n\r\nInformações:\r\n" + msgScriptAtual + "\r\n" + msgScriptNecessario, "Versão inválida");

                    Environment.Exit(0);
                }
                else
                {
                    LogManager.LogAlert("Versão compativel");
                    LogManager.LogLine("");
                }
            }



        }

        /// <summary>
        /// The first call (field null) starts a thread that runs this same method and returns;
        /// inside that thread the field is already set, so it takes the else branch and loops.
        /// </summary>
        public static void IniciarProcesseMonitoramentoNovaVersao()
        {
            if (monitoramentoNovaVersao == null)
            {
                monitoramentoNovaVersao = new Thread(() => IniciarProcesseMonitoramentoNovaVersao());
                monitoramentoNovaVersao.Priority = ThreadPriority.Lowest;
                monitoramentoNovaVersao.Start();
            }
            else
            {
                try
                {
                    // The loop ends only when the field is set to null or the thread is aborted by
                    // PararProcessoMonitoramentoNovaVersao.
                    while (monitoramentoNovaVersao != null && monitoramentoNovaVersao.IsAlive)
                    {
                        try
                        {
                            // 1000 * 60 * 30 = 1,800,000 ms, i.e. 30 minutes; the wait comes
                            // before each check, so the first check runs 30 minutes after startup.
                            Thread.Sleep(1000 * 60 * 30);

                            LogManager.ClearLog();

                            if (ExecutandoAtualizacao == false)
                            {
                                // Passing true runs the check on its own thread, so this loop goes
                                // straight back to sleeping.
                                AutoUpdateService.VerificarNovaVersaoServidor(true);
                            }

                        }    
                        catch (Exception e)
                        {
                            // Errors inside one iteration are logged and the loop continues.
                            LogManager.LogError("ERRO NO SERVIÇO DE MONITORAMENTO DE NOVA VERSÃO\r\n" + (e == null ? "ERRO INESPERADO" : e.Message));
                        }
                    }
                }
                catch (Exception e)
                {
                    if (LogManager.PodeAdiconarLog())
                    {
                        LogManager.LogError("ERRO NO SERVIÇO DE MONITORAMENTO DE NOVA VERSÃO[2]\r\n" + (e == null ? "ERRO INESPERADO" : e.Message), null);

                        frmMain.Instance.tbErro.Text = "ERRO NO SERVIÇO DE MONITORAMENTO DE NOVA VERSÃO[2]\r\n" + (e == null ? "ERRO INESPERADO" : e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Nulling the field, also when Abort throws (for example when no thread was started), lets
        /// a later call to IniciarProcesseMonitoramentoNovaVersao start a fresh loop.
        /// </summary>
        public static void PararProcessoMonitoramentoNovaVersao()
        {
            try
            {
                monitoramentoNovaVersao.Abort();
                monitoramentoNovaVersao = null;
            }
            catch
            {
                monitoramentoNovaVersao = null;
            }
        }

    }
}
