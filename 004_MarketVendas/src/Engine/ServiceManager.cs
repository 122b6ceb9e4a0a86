/*
 * Runs the external-sales TCP server and carries out the commands that mobile clients send to it.
 * InicializarServicos builds a ServerEngine, wires up login checks and a table of command
 * handlers, and starts it only when the server configuration reports no error. Each handler first
 * calls PodeProcessarComando, which turns the client away during an update, a configuration error,
 * database maintenance or a version mismatch. It then logs through the user's UserActionManager
 * and works with files in the local FTP folder, SQLite copies of those files and the Postgres
 * connection. The shared state is the server instance and two flags that hold back a stop request
 * arriving during startup until startup has ended.
 */
using Market.Lib.Functions;
using Market.Lib.Persistence.Database.SGDB;
using Market.Lib.Persistence.Database.SGDB.Postgre;
using Market.Lib.Socket;
using Market.Vendas.Control;
using Market.Vendas.Model;
using Market.Vendas.Model.Entity;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Market.Lib.Persistence.Database;
using System.Threading;
using System.IO;
using Market.Lib.Persistence.XML;
using System.IO.Compression;
using Ionic.Zip;
using Market.Lib.Persistence.Database.SGDB.SQLite;
using Market.Lib.Persistence.Database.Engine;
using Market.Vendas.Model.Mobile;

namespace Market.Vendas.Engine
{
    /// <summary>
    /// All state is static, so there is exactly one server per process; starting it again replaces
    /// the reference held in server without stopping the earlier instance.
    /// </summary>
    public static class ServiceManager
    {
        #region Propriedades Estaticas

        /// <summary>
        /// Null means no server exists. InicializarServicos assigns it, FinalizarServicos stops it
        /// and clears it, and ServicosExecutando only tests it for null.
        /// </summary>
        private static ServerEngine server = null;

        /// <summary>
        /// True while an InicializarServicos body is running; FinalizarServicos reads it to decide
        /// whether it may stop the server now or must leave that to the finally block of the
        /// running startup.
        /// </summary>
        private static bool Inicializando = false;
        /// <summary>
        /// Records that a stop was requested; the finally block of InicializarServicos checks it so
        /// that a stop asked for mid-startup still happens once startup ends.
        /// </summary>
        private static bool Finalizado = false;

        #endregion

        #region Metodos Estaticos

        /// <summary>
        /// With criarNovaThread true this starts a worker thread that calls back into this method
        /// with false and returns at once; with false it does the real setup on the calling thread,
        /// blocking for at least the two sleeps below.
        /// </summary>
        public static void InicializarServicos(bool criarNovaThread)
        {
            Inicializando = true;
            // A stop request from an earlier run must not stop this one.
            Finalizado = false;
            try
            {
                if (criarNovaThread)
                {
                    // The worker calls the method recursively, so the inner call sets and clears
                    // the flags on its own; the outer call's finally has already run by the time
                    // the worker is far along.
                    new Thread(new ThreadStart(() =>
                    {
                        try
                        {
                            InicializarServicos(false);
                            // The main form is closed only after a successful start, when the form
                            // exists and is visible, and not when the process was launched from
                            // Visual Studio; a failed start leaves the form open.
                            if (server != null && server.Active && View.frmMain.Instance != null && View.frmMain.Instance.Visible && !Lib.Functions.Util.RunningByVisualStudio())
                            {
                                View.frmMain.Instance.Close();
                            }
                        }
                        finally
                        {
                            // Runs whether startup succeeded or threw, so the form's controls come
                            // back even when the server could not start.
                            if (View.frmMain.Instance != null)
                            {
                                View.frmMain.Instance.HabilitarControles();
                            }
                        }
                    })).Start();
                }
                else
                {
                    // The listening port comes from the loaded configuration, so
                    // Manager.Configuracao must be loaded before this runs.
                    server = new ServerEngine(Manager.Configuracao.nr_porta_servidor, null);
                    // These reply codes are set on the engine before any command is registered;
                    // the handlers below write their own codes from Const as well.
                    server.CodeOK = Const.CMD_CODE_OK;
                    server.CodeError = Const.CMD_CODE_ERROR;
                    server.CodeStatus = Const.CMD_CODE_STATUS;
                    server.CodeLoginOK = Const.CMD_CODE_LOGIN_OK;
                    server.CodeInvalidLogin = Const.CMD_CODE_INVALID_LOGIN;

                    // The welcome text shows the version name and the numeric VERSION_CODE that
                    // PodeProcessarComando later compares with the database's minimum.
                    server.WelcomeMessage = "Bem vindo ao servidor de vendas externas Empresa Exemplo." +
                                            "\r\n" +
                                            "Versão do servidor: " + Const.VERSION_NAME + " (" + Const.VERSION_CODE + ")." +
                                            "\r\n" +
                                            "Favor autentifique-se" +
                                            "";

                    // An empty handler: connecting by itself triggers no work here.
                    server.ClientConnect += delegate (ServerTcpLink client) { };
                    // Looks up the user by name and compares the stored password with the given
                    // one after uppercasing both, so case is ignored; an unknown user returns
                    // false.
                    server.LoginCheck = delegate (string user, string pass)
                    {
                        Usuario u = Usuario.Find(user);
                        return u != null && u.ds_senha.ToUpper().Equals(pass.ToUpper());
                    };
                    // This second check is the one handed to the engine's Authentification;
                    // MaxErrors is set to 1, and blank user or password fails before any database
                    // lookup.
                    SimpleServerAuthentificationParams authParams = new SimpleServerAuthentificationParams();
                    authParams.MaxErrors = 1;
                    authParams.CheckAuthentificationMethod = (values) =>
                    {
                        String user = authParams.GetUserName(values);
                        String pass = authParams.GetPassword(values);
                        if (!StringHelper.IsEmpty(user, true) && !StringHelper.IsEmpty(pass, true))
                        {
                            Usuario u = Usuario.Find(user);
                            // EqualsIgnoreCase with false as its third argument decides the match;
                            // a user found with a different password fails the same way as an
                            // unknown user.
                            return u != null && StringHelper.EqualsIgnoreCase(u.ds_senha, pass, false);
                        }
                        return false;
                    };
                    server.Authentification = authParams;

                    // Runs after a successful login; pruning old log files is best effort, and the
                    // empty catch keeps a failure there from affecting the session that just
                    // logged in.
                    server.OnClientLoginOK =  (ServerTcpLink client) =>
                    {
                        UserActionManager m = UserActionManager.GetManager(client.UserName);
                        try
                        {                            
                            if(m != null)
                                m.RemoveOldLogs();
                        }
                        catch { }
                    };
                    // Each command constant maps to one static handler with the same four-argument
                    // signature; the engine hands over the parsed parameters and the raw line, and
                    // the handlers decide their own reply codes.
                    server.Commands.Add(Const.CMD_MOVEL_INFO, delegate (ServerTcpLink client, String cmd, List<String> par, String rawCmd)
                    {
                        ExecutarComando_MovelInfo(client, cmd, par, rawCmd);
                    });
                    server.Commands.Add(Const.CMD_FTP_CONFIG, delegate (ServerTcpLink client, String cmd, List<String> par, String rawCmd)
                    {
                        ExecutarComando_FTPConfig(client, cmd, par, rawCmd);
                    });
                    server.Commands.Add(Const.CMD_GERAR, delegate (ServerTcpLink client, String cmd, List<String> par, String rawCmd)
                    {
                        ExecutarComando_Gerar(client, cmd, par, rawCmd);
                    });
                    server.Commands.Add(Const.CMD_FAT, delegate (ServerTcpLink client, String cmd, List<String> par, String rawCmd)
                    {
                        ExecutarComando_Faturar(client, cmd, par, rawCmd);
                    });
                    server.Commands.Add(Const.CMD_CLIENTE_PRE, delegate (ServerTcpLink client, String cmd, List<String> par, String rawCmd)
                    {
                        ExecutarComando_ClientePre(client, cmd, par, rawCmd);
                    });
                    server.Commands.Add(Const.CMD_UPDATE, delegate (ServerTcpLink client, String cmd, List<String> par, String rawCmd)
                    {
                        ExecutarComando_Update(client, cmd, par, rawCmd);
                    });
                    server.Commands.Add(Const.CMD_ROTA_DIA, delegate (ServerTcpLink client, String cmd, List<String> par, String rawCmd)
                    {
                        ExecutarComando_RotaDia(client, cmd, par, rawCmd);
                    });                    
                    server.Commands.Add(Const.CMD_RELATORIO_VENDEDOR, delegate (ServerTcpLink client, String cmd, List<String> par, String rawCmd)
                    {
                        ExecutarComando_RelatorioVendedor(client, cmd, par, rawCmd);
                    });

                    server.Commands.Add(Const.CMD_RELATORIO_CLIENTE_HISTORICO, delegate (ServerTcpLink client, String cmd, List<String> par, String rawCmd)
                    {
                        ExecutarComando_RelatorioClienteHistorico(client, cmd, par, rawCmd);
                    });

                    // The two pauses put about four seconds between building the engine and
                    // starting it.
                    Thread.Sleep(2000);
                    LogManager.Log("Iniciando servidor de vendas externas.....");
                    Thread.Sleep(2000);
                    // An empty error string means the configuration is complete; any text is the
                    // reason the server stays stopped, and it is logged instead of starting.
                    String errorConfig = Manager.Configuracao.GetServerConfigErrorStatus();
                    if (StringHelper.IsEmpty(errorConfig, true))
                    {
                        server.Start();
                        LogManager.LogLine("OK");
                        LogManager.LogLine("");
                    }
                    else
                    {
                        LogManager.LogLine("");
                        LogManager.LogError("NÃO É POSSIVEL INICIAR O SEVIÇO DE VENDAS EXTERNAS\r\n" + errorConfig);
                    }                    
                }
            }
            catch
            {
                // Rethrowing keeps the exception for the caller while the finally block below
                // still clears the flag and applies any pending stop.
                throw;
            }
            finally
            {                
                // Clearing the flag first lets the FinalizarServicos call below get past its early
                // return and really stop the server.
                Inicializando = false;
                if (Finalizado)
                {
                    FinalizarServicos();
                }
            }
        }

        /// <summary>
        /// Calling it during startup only sets Finalizado and returns; InicializarServicos' finally
        /// then calls it again with Inicializando false, and that call stops and releases the
        /// server.
        /// </summary>
        public static void FinalizarServicos()
        {
            Finalizado = true;
            if (Inicializando)
            {
                return;
            }
            if (ServicosExecutando())
            {
                server.Stop();
                server = null;
            }
        }

        /// <summary>
        /// Tests only whether a server object exists, not whether it accepted a connection or is
        /// listening.
        /// </summary>
        public static Boolean ServicosExecutando()
        {
            return server != null;
        }

        /// <summary>
        /// Called first by every command handler; the checks run in a fixed order and the first
        /// failing one writes a banner, disconnects the client and returns false. An exception
        /// during the checks is logged and also returns false, but leaves the client connected.
        /// True is returned only when all five checks pass.
        /// </summary>
        public static Boolean PodeProcessarComando(ServerTcpLink client)
        {
            try
            {
                #region Se esta atualizando

                // Blocks every command while the auto-update service is replacing the server;
                // Disconnect sits in finally so the client is dropped even if writing the banner
                // fails.
                if (AutoUpdateService.ExecutandoAtualizacao)
                {
                    try
                    {
                        client.WriteLine("-");
                        client.WriteLine("***********************************");
                        client.WriteLine("   O SERVIDOR DE VENDAS EXTERNAS ESTÁ SENDO ATUALIZADO");
                        client.WriteLine("   POR FAVOR, TENTE NOVAMENTE MAIS TARDE");
                        client.WriteLine("***********************************");
                    }
                    finally
                    {
                        client.Disconnect(true);
                    }
                    return false;
                }

                #endregion

                #region Se nao tem todas as informacoes necessarias tabela servidor

                // The same configuration check as at startup, repeated on each command, so a
                // configuration that loses required values later still stops commands from
                // running.
                var error = Manager.Configuracao.GetServerConfigErrorStatus();
                if (!StringHelper.IsEmpty(error, true))
                {
                    try
                    {
                        client.WriteLine("-");
                        client.WriteLine("***********************************");
                        client.WriteLine("   CONFIGURAÇÕES INCORRETAS NO SERVIDOR");
                        client.WriteLine("   " + error);
                        client.WriteLine("***********************************");
                    }
                    finally
                    {
                        client.Disconnect(true);
                    }
                    return false;
                }

                #endregion

                #region Se a base esta em manutencao

                // Reloads the database information on each command; the maintenance flag and both
                // version numbers read below come from this load.
                GestorInfo.Load();
                if (GestorInfo.Is_base_manutencao)
                {
                    try
                    {
                        client.WriteLine("-");
                        client.WriteLine("***********************************");
                        client.WriteLine("   O MARKET GESTOR ESTA EM MANUTENÇÃO NO MOMENTO");
                        client.WriteLine("   POR FAVOR, TENTE NOVAMENTE MAIS TARDE");
                        client.WriteLine("***********************************");
                    }
                    finally
                    {
                        client.Disconnect(true);
                    }
                    return false;
                }

                #endregion

                #region Sse esta na versao do servidor de vendas

                // VERSION_CODE is this server's own build number, the same one shown in the welcome
                // message. When the database requires a newer build, the client is turned away and
                // a new version check is started.
                if (Const.VERSION_CODE < GestorInfo.Nr_versao_servidor_minimo)
                {
                    try
                    {
                        client.WriteLine("-");
                        client.WriteLine("***********************************");
                        client.WriteLine("   O SERVIDOR DE VENDAS ENTROU EM MODO DE ATUALIZAÇÃO");
                        client.WriteLine("   POR FAVOR, TENTE NOVAMENTE MAIS TARDE");
                        client.WriteLine("***********************************");
                    }
                    finally
                    {
                        client.Disconnect(true);
                    }

                    // The version check starts only after the client was disconnected, so the
                    // client never waits for it.
                    AutoUpdateService.VerificarNovaVersaoServidor(true);
                    return false;
                }

                #endregion

                #region Se a base do gestor esta em uma versao compativel

                // The reverse direction of the check above: here the database is too old for this
                // server. For example a database at version 10 against a minimum of 12 is refused
                // until the database itself is upgraded.
                if (GestorInfo.Nr_versao_banco < Const.GESTOR_VERSAO_SCRIPT_MINIMO)
                {
                    try
                    {
                        client.WriteLine("-");
                        client.WriteLine("***********************************");
                        client.WriteLine("   A VERSÃO ATUAL DO MARKET GESTOR NÃO É SUPORTADA PELO SERVIDOR DE VENDAS EXTERNAS");
                        client.WriteLine("   SOLICITE AO AMINISTRADOR DO SISTEMA QUE ATUALIZE O MARKET GESTOR");
                        client.WriteLine("   POR FAVOR, TENTE NOVAMENTE MAIS TARDE");
                        client.WriteLine("***********************************");
                    }
                    finally
                    {
                        client.Disconnect(true);
                    }

                    return false;

                }

                #endregion

            }
            catch (Exception ex)
            {
                // Any error while checking is logged on the server and treated as a refusal, so no
                // command runs on an unknown state.
                LogManager.LogLine("ERRO AO VERIFICAR SE PODE PROCESSAR COMANDOS");
                LogManager.LogError(ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Resolves both paths to absolute form, with an empty value meaning the current directory,
        /// and checks that the path starts with the folder. The separator is appended so that a
        /// folder D:\ftp does not accept D:\ftp2\a.db3. For instance D:\ftp\..\x.db3 resolves to
        /// D:\x.db3 and is rejected, and the comparison ignores case.
        /// </summary>
        private static Boolean DentroDaPasta(String pasta, String caminho)
        {
            String basePath = Path.GetFullPath(String.IsNullOrEmpty(pasta) ? "." : pasta);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            String full = Path.GetFullPath(String.IsNullOrEmpty(caminho) ? "." : caminho);
            // A path equal to the folder itself fails, because it lacks the separator that
            // basePath now ends with.
            return full.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Opens the archive only to read entry names; each name is joined to the folder and
        /// checked with DentroDaPasta, and the first entry that resolves outside it throws before
        /// anything has been extracted.
        /// </summary>
        private static void ValidarEntradasZip(String arquivoZip, String pasta)
        {
            using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(arquivoZip))
            {
                foreach (ZipEntry entry in zip.Entries)
                {
                    // An entry such as ..\..\x.db3 resolves above the folder and makes the whole
                    // archive fail, not just that entry.
                    if (!DentroDaPasta(pasta, Path.Combine(pasta ?? "", entry.FileName)))
                    {
                        throw new Exception("Entrada do zip fora da pasta do FTP: " + entry.FileName);
                    }
                }
            }
        }

        #region Execute Comando MovelInfo

        /// <summary>
        /// Stores what the device reports about itself: the raw parameters go to a text file, the
        /// parsed ones update an XML register of devices in the user's folder, and the device entry
        /// is kept in the connection's session. Success and failure both answer with the same final
        /// code.
        /// </summary>
        public static void ExecutarComando_MovelInfo(ServerTcpLink client, String cmd, List<String> pars, String rawCmd)
        {
            if (!PodeProcessarComando(client)) return;

            try
            {

                UserActionManager manager = UserActionManager.GetManager(client.UserName);

                LogManager.LogLine("Vendedor: " + client.UserName + " - " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss"));
                LogManager.LogLine(rawCmd);
                LogManager.LogLine("");

                // RootFolder is joined by plain concatenation, so it has to end with a separator;
                // the text file is rewritten on each call and holds only the latest parameters.
                using (StreamWriter sw = new StreamWriter(manager.RootFolder + "movel_info.txt"))
                {
                    try
                    {
                        pars.ForEach(delegate(String v)
                        {
                            sw.WriteLine(v);
                        });
                    }
                    finally
                    {
                        sw.Close();
                    }
                }

                //Verificar se o arquivo xml existe, caso exista deserializar
                MovelConfigXML config = null;
                // The XML file keeps every device ever seen for this user, so entries accumulate
                // across calls instead of being replaced.
                String arquivo = manager.RootFolder + "movel_info.xml";
                if (File.Exists(arquivo))
                {
                    try
                    {
                        // A file that can't be read is replaced by an empty register, and the save
                        // below then overwrites it, losing the earlier entries.
                        config = XMLSerializer.Deserialize<MovelConfigXML>(arquivo);
                    }
                    catch
                    {
                        config = new MovelConfigXML();
                    }
                }
                else
                {
                    config = new MovelConfigXML();
                }


                // key is the device named by ID and keyTeste the one named by ID_TESTE; either
                // stays null when its parameter is missing.
                MovelInfo key = null;
                MovelInfo keyTeste = null;
                pars.ForEach(delegate(string info)
                {
                    // Only parameters of the form NAME=VALUE with exactly one equals sign count:
                    // ID=ab12 gives name ID and value ab12, while A=B=C splits into three parts
                    // and is ignored.
                    String[] value = info.Split(new char[] { '=' });
                    if (value.Length == 2)
                    {
                        if (StringHelper.EqualsIgnoreCase(value[0], "ID", false))
                        {
                            // An existing entry is reused, otherwise a new one is added to the
                            // register; if ID appears more than once, each value is added and the
                            // last becomes key.
                            key = config.FindKey(value[1]);
                            if (key == null)
                            {
                                key = new MovelInfo();
                                key.Id = value[1];
                                config.Key.Add(key);
                            }
                        }
                        else if (StringHelper.EqualsIgnoreCase(value[0], "ID_TESTE", false))
                        {
                            keyTeste = config.FindKeyTeste(value[1]);
                            if (keyTeste == null)
                            {
                                keyTeste = new MovelInfo();
                                keyTeste.Id = value[1];
                                config.KeyTeste.Add(keyTeste);
                            }
                        }
                    }
                });

                // Everything below depends on an ID parameter; without one the register is still
                // saved, but nothing is updated or stored in the session.
                if (key != null)
                {
                    key.UltimoAcesso = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");
                    // IdTeste is reset on each call so that only an ID_TESTE sent in this message
                    // links the device; the loop below sets it again when present.
                    key.IdTeste = null;
                    if (keyTeste != null)
                    {
                        keyTeste.UltimoAcesso = key.UltimoAcesso;
                        keyTeste.IdTeste = null;
                    }

                    pars.ForEach(delegate(string info)
                    {
                        String[] value = info.Split(new char[] { '=' });
                        if (value.Length == 2)
                        {                            
                            switch (value[0].ToUpper())
                            {
                                case "VERSION_NAME":
                                    key.VersionName = value[1];
                                    if (keyTeste != null)
                                        keyTeste.VersionName = value[1];
                                    break;
                                case "VERSION_CODE":
                                    // Non-numeric codes become 0, so VERSION_CODE=42 stores 42 and
                                    // VERSION_CODE=x stores 0.
                                    key.VersionCode = Number.IsNumber(value[1]) ? Convert.ToInt32(value[1]) : 0;
                                    if (keyTeste != null)
                                        keyTeste.VersionCode = Number.IsNumber(value[1]) ? Convert.ToInt32(value[1]) : 0;
                                    break;
                                // Only the main entry records the test id; the test entry gets the
                                // name, version and access time but no IdTeste of its own.
                                case "ID_TESTE":                                    
                                    key.IdTeste = value[1];
                                    break;
                            }
                        }
                    });

                   
                    // Kept in the connection's session so later work on this connection can read
                    // the device entry under that name.
                    client.Session["movel_info"] = key;


                }
                

                // config is assigned on every branch above, so the register is written on every
                // call that gets here.
                if (config != null)
                {
                    XMLSerializer.Serialize(config, arquivo);
                }


                // The same final code ends both this reply and the error reply in the catch, so
                // the client waits for one code either way.
                client.WriteLine("Informações processadas", Const.CMD_CODE_MOVEL_INFO_FINAL);
            }
            catch (Exception ex)
            {
                if (client.Connected)
                {
                    client.WriteError("Erro ao processar informações sobre o dispositivo móvel", ex, Const.CMD_CODE_MOVEL_INFO_FINAL);
                }
            }
        }
        #endregion

        #region Execute Comando FTP Config

        /// <summary>
        /// Sends the FTP connection settings, one line per value, each under its own reply code.
        /// The start and final lines frame the values, and the final line is sent from finally, so
        /// it comes even after an error.
        /// </summary>
        public static void ExecutarComando_FTPConfig(ServerTcpLink client, String cmd, List<String> pars, String rawCmd)
        {
            if (!PodeProcessarComando(client)) return;

            // Fetched outside the try, so the catch and finally blocks below can use the manager
            // when logging.
            UserActionManager manager = UserActionManager.GetManager(client.UserName);
            try
            {
                manager.AddLine();
                manager.AddLog("Iniciando comando ftp_config", true, true);
                // The first parameter, if any, is echoed in the start line so the log on the
                // client shows which address was requested.
                client.WriteLine("Iniciando retorno das configurações de FTP" + (!ListHelper.IsEmpty(pars) ? " -> " + pars[0] : ""), Const.CMD_CODE_FTP_CONFIG_INICIO);                

                // Only the exact, case-sensitive value local picks the local address; no
                // parameter, LOCAL or any other value gives the external one.
                String host = (!ListHelper.IsEmpty(pars) && pars[0].Equals("local") ? Manager.Configuracao.ds_endereco_ftp_local : Manager.Configuracao.ds_endereco_ftp_externo);
                manager.AddLog("Endereço: " + host, true, true);
                manager.AddLog("Porta: " + Manager.Configuracao.nr_porta_ftp, true, true);
                manager.AddLog("Usuario: " + Manager.Configuracao.nm_usuario_ftp, true, true);
                // The password is masked in the user log but sent in clear to the client a few
                // lines below.
                manager.AddLog("Senha: *****************", true, true);


                client.WriteLine(host, Const.CMD_CODE_FTP_CONFIG_ADDRESS);
                client.WriteLine(Manager.Configuracao.nr_porta_ftp.ToString(), Const.CMD_CODE_FTP_CONFIG_PORT);
                client.WriteLine(Manager.Configuracao.nm_usuario_ftp, Const.CMD_CODE_FTP_CONFIG_USER_NAME);
                client.WriteLine(Manager.Configuracao.ds_senha_ftp, Const.CMD_CODE_FTP_CONFIG_PASSWORD);
                client.WriteLine(FtpUtils.DirBarra(Manager.Configuracao.ds_root_folder_ftp), Const.CMD_CODE_FTP_CONFIG_ROOT_FOLDER);
            }
            catch (Exception ex)
            {
                manager.AddLogError("Erro ao enviar configurações do FTP", ex);
                if (client.Connected)
                {
                    client.WriteError("Erro ao enviar configurações do FTP", ex, Const.CMD_CODE_FTP_CONFIG_ERROR);

                }
                LogManager.LogError(ex);
            }
            finally
            {
                try
                {
                    manager.AddLog("Fim do comando ftp_config", true, true);
                }
                finally
                {
                    if (client.Connected)
                    {
                        client.WriteLine("Configurações de FTP enviadas", Const.CMD_CODE_FTP_CONFIG_FINAL);

                    }
                }
            }
        }

        #endregion

        #region Executar Comando Gerar

        /// <summary>
        /// Builds the update file for the logged-in seller. The data is first written to a history
        /// file through MobileDataBase.CreateDataBase, then placed in the local FTP folder either
        /// zipped or as a plain copy. The client is answered with the file name, and the final line
        /// follows from finally in all cases.
        /// </summary>
        public static void ExecutarComando_Gerar(ServerTcpLink client, String cmd, List<String> pars, String rawCmd)
        {
            if (!PodeProcessarComando(client)) return;

            UserActionManager manager = UserActionManager.GetManager(client.UserName);
            try
            {
                manager.AddLine();
                manager.AddLog("Iniciando comando gerar", true, true);
                client.WriteLine("Iniciando geração do arquivo de atualização", Const.CMD_CODE_GERAR_INICIO);

                // Both flags are just the presence of a parameter, in any position; semDados is
                // passed straight to CreateDataBase.
                Boolean semDados = ListHelper.Exists(pars, Const.CMD_GERAR_PARAM_PROGRESSO);
                Boolean zip = ListHelper.Exists(pars, Const.CMD_GERAR_PARAM_ZIP);

                // The entry inside a zip keeps the db3 name: for user v01 with zip set the FTP
                // folder gets att_v01.zip holding att_v01.db3, and without zip it gets
                // att_v01.db3.
                String arquivoNome = "att_" + client.UserName + ".db3";
                String nome = "att_" + client.UserName + (zip ? ".zip" : ".db3");
                String dest = Manager.Configuracao.ds_root_folder_ftp_local + nome;

                // The old file must be gone because the zip is created with FileMode.CreateNew,
                // which fails on an existing file; the extra existence check turns a delete that
                // failed quietly into a clear error.
                if (File.Exists(dest))
                {
                    FileUtils.Delete(dest);
                    if (File.Exists(dest))
                    {
                        throw new Exception("Não foi possivel excluir o antigo arquivo de atualizações do venddor do FTP\r\n" + dest);
                    }
                }

                // The history path comes from the user's manager, so each generation leaves its
                // own copy there besides the file placed in the FTP folder.
                String origem = manager.GetHistAttFilePath();
                manager.AddLog("Arquivo para histórico de atualização: " + origem, true, true);
                Market.Vendas.Control.MobileDataBase.CreateDataBase(client.UserName, origem, client, semDados, manager);
                manager.AddLog("Arquivo na pasta de histórico de atualização gerado", true, true);
                manager.AddLog("Tentar copiar arquivo para pasta do FTP: " + dest, true, true);

                #region Compactar
                if (zip)
                {
                    // System.IO.Compression writes this archive, while the upload commands read
                    // theirs with Ionic.Zip; both handle standard zip files.
                    using (FileStream fs = new FileStream(dest, FileMode.CreateNew))
                    {
                        using (ZipArchive arq = new ZipArchive(fs, ZipArchiveMode.Create))
                        {
                            ZipFileExtensions.CreateEntryFromFile(arq, origem, arquivoNome);                            
                        }
                    }
                }
                #endregion
                else
                {
                    File.Copy(origem, dest, true);
                }
                // Checked again after writing so that a copy or zip that failed without throwing
                // is still reported as an error.
                if (!File.Exists(dest))
                {
                    throw new Exception("Não conseguiu copiar o arquivo de atualização do vendedor para o FTP!\r\n" + dest);
                }

                // Only the bare file name goes to the client, not the server's local path.
                client.WriteLine(nome, Const.CMD_CODE_GERAR_CONCLUIDO);
                manager.AddLog("Arquivo de atualização gerado com sucesso", true, true);
            }
            catch (Exception ex)
            {
                manager.AddLogError("Erro ao gerar arquivo de atualização", ex);
                if (client.Connected)
                {
                    client.WriteError("Erro ao gerar arquivo de atualização", ex);
                }
                LogManager.LogError(ex);
            }
            finally
            {
                try
                {
                    manager.AddLog("Fim do comando gerar", true, true);
                }
                finally
                {
                    if (client.Connected)
                    {
                        // Sent from finally whenever the client is still connected, so it follows
                        // both the success and the error replies.
                        client.WriteLine("Geração de atualização concluída", Const.CMD_CODE_GERAR_FINAL);
                    }
                }
            }
        }
        #endregion

        #region Executar Comando Faturar
        /// <summary>
        /// Bills orders from a file the client uploaded to the FTP folder: the first parameter
        /// names the file, and every further parameter is an order number. The file is checked,
        /// unzipped if needed, copied to history, and each order is billed from that copy. A
        /// failing order is reported and the loop goes on to the next one.
        /// </summary>
        public static void ExecutarComando_Faturar(ServerTcpLink client, String cmd, List<String> pars, String rawCmd)
        {
            if (!PodeProcessarComando(client)) return;

            UserActionManager manager = UserActionManager.GetManager(client.UserName);

            try
            {
                manager.AddLine();
                manager.AddLog("Iniciando comando faturar", true, true);

                client.WriteLine("Iniciando faturamento", Const.CMD_CODE_FAT_INICIO);

                // All parameters are logged before validation, so even a refused call leaves its
                // input in the user log.
                manager.AddLog("Parametros: " + pars.Count, true, true);
                int i = 0;
                pars.ForEach(delegate(String p)
                {
                    manager.AddLog("Parametro " + (++i) + " = " + p, true, true);
                });

                if (pars.Count == 0)
                {
                    throw new Exception("Nenhum parâmetro de entrada informado, é necessário informar ao menos o código de um pedido para faturar");
                }

                // The name is appended to the folder as given; with folder D:\ftp\ and name
                // ..\outro\p.db3 the path resolves to D:\outro\p.db3 and the check below refuses
                // it.
                String orig = Manager.Configuracao.ds_root_folder_ftp_local + pars[0];
                manager.AddLog("Arquivo de pedidos na pasta do FTP: " + orig, true, true);
                if (!DentroDaPasta(Manager.Configuracao.ds_root_folder_ftp_local, orig))
                {
                    throw new Exception("Arquivo de pedido fora da pasta do FTP: " + orig);
                }
                if (!File.Exists(orig))
                {
                    throw new Exception("Arquivo de pedido não encontrado na pasta do FTP: " + orig);
                }
                // All entries of an uploaded zip are checked before extraction, so an archive with
                // any entry outside the folder is refused before anything is written.
                if (orig.ToUpper().EndsWith(".ZIP"))
                {
                    ValidarEntradasZip(orig, Manager.Configuracao.ds_root_folder_ftp_local);
                }

                #region Extraindo zip caso for compactado
                if (orig.ToUpper().EndsWith(".ZIP"))
                {
                    using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(orig))
                    {                        
                        // Extraction overwrites same-named files in the FTP folder without asking.
                        zip.ExtractAll(Manager.Configuracao.ds_root_folder_ftp_local, ExtractExistingFileAction.OverwriteSilently);
                        IEnumerator<ZipEntry> enmu = zip.Entries.GetEnumerator();
                        // Only the first entry decides: entries ped.db3 then foto.jpg give ped.db3
                        // as the data file, while foto.jpg then ped.db3 throws even though both
                        // files were extracted.
                        if (enmu.MoveNext() && enmu.Current.FileName.ToUpper().EndsWith(".DB3"))
                        {
                            orig = Path.Combine(Manager.Configuracao.ds_root_folder_ftp_local, enmu.Current.FileName);
                        }
                        else
                        {
                            throw new Exception("Não foi localizado nenhum arquivo de dados dentro do zip transmitido ao servidor");
                        }
                    }
                }
                #endregion


                String dest = manager.GetHistPedidoFilePath();
                manager.AddLog("Tentar copiar arquivo de pedido do FTP para pasta de histórico de faturamento de pedido: " + dest, true, true);
                // The FTP file is copied to a history path, and the billing below reads only that
                // copy.
                File.Copy(orig, dest, true);

                manager.AddLog("Buscando informações sobre o usuário: " + client.UserName, true, true);
                Usuario usr = Usuario.Find(client.UserName);
                if (usr == null)
                {
                    throw new Exception("Informações sobre o vendedor não encontrada: " + client.UserName);
                }

                // A user without a seller code can't be billed for, so the whole command stops
                // before touching any order.
                if (usr.cd_vendedor == 0)
                {
                    throw new Exception("Código do usuário no Market Gestor para o vendedor não definido: " + client.UserName);
                }

                manager.AddLog("Código de vendedor no Market Gestor: " + usr.cd_vendedor, true, true);

                // Starts at 1 because pars[0] is the file name; i is reused from the logging loop.
                // With pars p.zip, 15, abc, 16, orders 15 and 16 are billed and abc gets an error
                // line.
                for (i = 1; i < pars.Count; i++)
                {
                    String nrPedido = pars[i];

                    manager.AddLog("Iniciando faturamento para o pedido Nr.: " + nrPedido, true, true);
                    int cdPedido;
                    if (Int32.TryParse(nrPedido, out cdPedido))
                    {
                        try
                        {
                            // The error for one order is caught here, so the orders after it are
                            // still processed.
                            PersistenciaPedido.FaturarPedido(dest, cdPedido, usr, manager, client);
                        }
                        catch (Exception ex)
                        {
                            manager.AddLogError("Erro ao faturar pedido", ex);
                            if (client.Connected)
                            {
                                client.WriteError("Erro ao faturar pedido", ex);
                            }
                            LogManager.LogError(ex);
                        }
                    }
                    else
                    {
                        String msg = "Não conseguiu converter o parâmetro '" + nrPedido + "' para número";
                        manager.AddLogError(msg);
                        // This reply is written without checking Connected, unlike the other error
                        // paths in this method.
                        client.WriteError(msg);
                        LogManager.LogError(msg);
                    }
                }
            }
            catch (Exception ex)
            {
                manager.AddLogError("Erro ao faturar pedido", ex);
                if (client.Connected)
                {
                    client.WriteError("Erro ao faturar pedido", ex);
                }
                LogManager.LogError(ex);
            }
            finally
            {
                try
                {
                    manager.AddLog("Fim do comando faturar", true, true);
                }
                finally
                {
                    if (client.Connected)
                    {
                        client.WriteLine("Final do faturamento", Const.CMD_CODE_FAT_FINAL);
                    }
                }
            }
        }
        #endregion

        #region Executar Comando Cliente Pre
        /// <summary>
        /// Registers new customers that the seller captured on the device. The uploaded SQLite file
        /// goes through the same checks, unzip and history copy as in faturar. Its released
        /// cliente_pre rows are then sent one by one to a database function, and the client gets a
        /// result line per row. An error opening a query stops the remaining rows.
        /// </summary>
        public static void ExecutarComando_ClientePre(ServerTcpLink client, String cmd, List<String> pars, String rawCmd)
        {
            if (!PodeProcessarComando(client)) return;

            UserActionManager manager = UserActionManager.GetManager(client.UserName);

            try
            {
                manager.AddLine();
                manager.AddLog("Iniciando comando cliente pré", true, true);

                // The start line uses the literal cliente_pre as its code, not a Const value like
                // the other lines of this command.
                client.WriteLine("Iniciando pré cadastro de cliente", "cliente_pre");

                manager.AddLog("Parametros: " + pars.Count, true, true);
                int i = 0;
                pars.ForEach(delegate(String p)
                {
                    manager.AddLog("Parametro " + (++i) + " = " + p, true, true);
                });

                if (pars.Count == 0)
                {
                    throw new Exception("Nenhum parâmetro de entrada informado, é necessário informar o nome do arquivo de pré cadastro");
                }

                // Joined and checked the same way as in faturar, including the zip entry check and
                // the rule that only the first entry of the archive is used.
                String orig = Manager.Configuracao.ds_root_folder_ftp_local + pars[0];
                manager.AddLog("Arquivo de pré cadastro na pasta do FTP: " + orig, true, true);
                if (!DentroDaPasta(Manager.Configuracao.ds_root_folder_ftp_local, orig))
                {
                    throw new Exception("Arquivo de pré cadastro fora da pasta do FTP: " + orig);
                }
                if (!File.Exists(orig))
                {
                    throw new Exception("Arquivo de pré cadastro não encontrado na pasta do FTP: " + orig);
                }
                if (orig.ToUpper().EndsWith(".ZIP"))
                {
                    ValidarEntradasZip(orig, Manager.Configuracao.ds_root_folder_ftp_local);
                }
                
                #region Extraindo zip caso for compactado
                if (orig.ToUpper().EndsWith(".ZIP"))
                {
                    using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(orig))
                    {
                        zip.ExtractAll(Manager.Configuracao.ds_root_folder_ftp_local, ExtractExistingFileAction.OverwriteSilently);
                        IEnumerator<ZipEntry> enmu = zip.Entries.GetEnumerator();
                        if (enmu.MoveNext() && enmu.Current.FileName.ToUpper().EndsWith(".DB3"))
                        {
                            orig = Path.Combine(Manager.Configuracao.ds_root_folder_ftp_local, enmu.Current.FileName);
                        }
                        else
                        {
                            throw new Exception("Não foi localizado nenhum arquivo de dados dentro do zip transmitido ao servidor");
                        }
                    }
                }
                #endregion

                String dest = manager.GetHistClientePreFilePath();
                manager.AddLog("Tentar copiar arquivo de pré cadastro do FTP para pasta de histórico: " + dest, true, true);
                // The rows are read from this history copy, not from the file in the FTP folder.
                File.Copy(orig, dest, true);

                manager.AddLog("Buscando informações sobre o usuário: " + client.UserName, true, true);
                Usuario usr = Usuario.Find(client.UserName);
                if (usr == null)
                {
                    throw new Exception("Informações sobre o vendedor não encontrada: " + client.UserName);
                }

                if (usr.cd_vendedor == 0)
                {
                    throw new Exception("Código do usuário no Market Gestor para o vendedor não definido: " + client.UserName);
                }

                manager.AddLog("Código de vendedor no Market Gestor: " + usr.cd_vendedor, true, true);

                // The parameters are read now; otherwise the registration below would follow the
                // values that the last gerar or fat loaded.
                Model.Gestor.ParametroMovel.Load(usr);

                PostgreConnection connGestor = null;
                SQLiteConnection connMobile = null;
                // The Postgres connection is released by both the using block and the explicit
                // Disconnect in finally, even when a row fails.
                using (connGestor = Manager.GetGestorConnectionDao())
                {
                    try
                    {
                        using (connMobile = new SQLiteConnection(ConnectionStrings.GetSQLite(dest)))
                        {

                            //Carregar todos os clientes pré liberado para cadastro no movel
                            List<ClientePre> clientesPre = DatabaseLoader.LoadAll<ClientePre>("select * from cliente_pre where is_liberado = 1", connMobile);
                            
                            // The flag loaded from ParametroMovel picks the function: when
                            // pre-registration is disabled customers go straight to
                            // fn_inserir_cliente, otherwise they go to fn_inserir_cliente_pre.
                            String sql = (Model.Gestor.ParametroMovel.Is_desabilitar_pre_cadastro ? "cadastro.fn_inserir_cliente" : "cadastro.fn_inserir_cliente_pre");

                            // Every argument is cast to a database domain type so the call matches
                            // the function's signature; the :name placeholders are filled per row
                            // below.
                            String query =
                            " select * from " + sql + "(" +    
                            "   cast(:nr_cpf_cnpj as dm_varchar20),"           +
                            "   cast(:cd_base_vendedor as dm_codigo),"         +
                            "   cast(:nm_base as dm_nome),"                    +
                            "   cast(:nm_fantasia as dm_nome),"                +
                            "   cast(:nr_rg_ie as dm_varchar20),"              +
                            "   cast(:nr_fone as dm_varchar20),"               +
                            "   cast(:ds_email as dm_varchar100),"             +
                            "   cast(:vl_limite as dm_valor),"                 +
                            "   cast(:nr_cep as dm_varchar8),"                 +
                            "   cast(:ds_logradouro_tipo as dm_varchar30),"    +
                            "   cast(:nm_logradouro as dm_nome),"              +
                            "   cast(:nr_endereco as dm_int),"                 +
                            "   cast(:nm_bairro as dm_nome),"                  +
                            "   cast(:cd_cidade as dm_codigo),"                +
                            "   cast(:nm_cidade as dm_nome),"                  +
                            "   cast(:ds_obs as dm_varchar60),"                +
                            "   cast(:cd_plano_pgto as dm_codigo)"             +
                            ")";

                            foreach (ClientePre clientePre in clientesPre)
                            {

                                // A new Query is built for each row so no parameter values carry
                                // over from the row before.
                                Query q = new Query(connGestor, query);
                                q.Params.Clear();

                                q.Params.Add("nr_cpf_cnpj", DbType.String, clientePre.Nr_cpf_cnpj);
                                q.Params.Add("cd_base_vendedor", DbType.Int32, usr.cd_vendedor);
                                q.Params.Add("nm_base", DbType.String, clientePre.Nm_base);
                                q.Params.Add("nm_fantasia", DbType.String, clientePre.Nm_fantasia);
                                q.Params.Add("nr_rg_ie", DbType.String, clientePre.Nr_rg_ie);
                                q.Params.Add("nr_fone", DbType.String, clientePre.Nr_fone);
                                q.Params.Add("ds_email", DbType.String, clientePre.Ds_email);
                                q.Params.Add("vl_limite", DbType.Double, clientePre.Vl_limite);
                                q.Params.Add("nr_cep", DbType.String, clientePre.Nr_cep);
                                q.Params.Add("ds_logradouro_tipo", DbType.String, clientePre.Ds_logradouro_tipo);
                                q.Params.Add("nm_logradouro", DbType.String, clientePre.Nm_logradouro);
                                q.Params.Add("nr_endereco", DbType.Int32, clientePre.Nr_endereco);
                                q.Params.Add("nm_bairro", DbType.String, clientePre.Nm_bairro);
                                q.Params.Add("cd_cidade", DbType.Int32, clientePre.Cd_cidade);
                                q.Params.Add("nm_cidade", DbType.String, clientePre.Nm_cidade);
                                q.Params.Add("ds_obs", DbType.String, clientePre.Ds_obs);
                                q.Params.Add("cd_plano_pgto", DbType.Int32, clientePre.Cd_plano_pgto);

                                IDataReader tr = null;
                                try
                                {
                                    tr = q.Open();
                                }
                                catch (Exception ex)
                                {
                                    // Aborts the whole batch: rows already sent stay sent, and the
                                    // rest are skipped, with the customer's name in the message.
                                    throw new Exception("Erro inexperado ao inserir pré cadastro do cliente: " + clientePre.Nm_base + ".\n\rMensagem original: " + ex.Message);
                                }

                                // Only the first result row is read; a zero or negative cd_retorno
                                // counts as success.
                                if (tr.Read())
                                {
                                    if (DataReaderHelper.GetInt(tr, "cd_retorno", true) > 0)
                                    {
                                        String ms = DataReaderHelper.GetString(tr, "ds_retorno");
                                        if (!StringHelper.IsEmpty(ms, true))
                                        {
                                            // A positive cd_retorno with an empty ds_retorno sends
                                            // no error line at all, only the CPF/CNPJ line below.
                                            client.WriteLine(ms, Const.CMD_CODE_CLIENTE_PRE_ERROR);
                                        }
                                    }
                                    else
                                    {
                                        client.WriteLine("Pré cadastro realizado: " + clientePre.Nm_base, Const.CMD_CODE_CLIENTE_PRE_STATUS);
                                    }
                                    // Sent for both outcomes, so the client gets the CPF/CNPJ of
                                    // every row that reached the database, whether accepted or
                                    // refused.
                                    client.WriteLine(clientePre.Nr_cpf_cnpj, Const.CMD_CODE_CLIENTE_PRE_GRAVADO);
                                }
                                tr.Close();
                            }

                        }
                    }
                    finally
                    {
                        connGestor.Disconnect();
                    }
                }

            }
            catch (Exception ex)
            {
                manager.AddLogError("Erro ao efetuar pré cadastro de cliente", ex);
                if (client.Connected)
                {
                    client.WriteError("Erro ao efetuar pré cadastro de cliente", ex);
                }
                LogManager.LogError(ex);
            }
            finally
            {
                try
                {
                    manager.AddLog("Fim do comando cliente pré", true, true);
                }
                finally
                {
                    if (client.Connected)
                    {
                        client.WriteLine("Final do pré cadastro de cliente", Const.CMD_CODE_CLIENTE_PRE_FINAL);
                    }
                }
            }

        }
        #endregion

        #region Executar Comando Update
        /// <summary>
        /// Lets a client trigger the server's own update check. The gate in PodeProcessarComando
        /// already refuses this while an update is running. Unlike the other commands, success is
        /// answered with a single OK and there is no start or final line.
        /// </summary>
        public static void ExecutarComando_Update(ServerTcpLink client, String cmd, List<String> pars, String rawCmd)
        {
            if (!PodeProcessarComando(client)) return;

            UserActionManager manager = UserActionManager.GetManager(client.UserName);
            try
            {
                manager.AddLine();
                manager.AddLog("Iniciando atualização remota do servidor, usuário: " + (client != null ? client.UserName : ""), true, true);

                // Called with true, as when a client is refused for being below the minimum
                // version.
                AutoUpdateService.VerificarNovaVersaoServidor(true);

                manager.AddLog("OK", true, true);
                client.WriteOK("OK");                
            }
            catch (Exception ex)
            {
                manager.AddLogError("Erro ao atualizar servidor remotamente", ex);
                if (client.Connected)
                {
                    client.WriteError("Erro ao atualizar servidor remotamente", ex);
                }
                LogManager.LogError(ex);

            }
        }
        #endregion

        #region Executar Comando RelatorioVendedor
        /// <summary>
        /// Builds a sales report for the logged-in seller for one month: pars[0] is the month and
        /// pars[1] the year. Rows come back as a text table with a header, one row per customer and
        /// month, and a footer of totals. The whole table is sent as a single reply.
        /// </summary>
        public static void ExecutarComando_RelatorioVendedor(ServerTcpLink client, String cmd, List<String> pars, String rawCmd)
        {
            if (!PodeProcessarComando(client)) return;

            UserActionManager manager = UserActionManager.GetManager(client.UserName);
            try
            {

                // The seller is validated before anything is logged, so a missing user leaves only
                // the error entry in the user log.
                Usuario usr = Usuario.Find(client.UserName);
                if (usr == null)
                {
                    throw new Exception("Informações sobre o vendedor não encontrada: " + client.UserName);
                }

                if (usr.cd_vendedor == 0)
                {
                    throw new Exception("Código do usuário no Market Gestor para o vendedor não definido: " + client.UserName);
                }

                manager.AddLine();
                manager.AddLog("Iniciando comando: relatorio_vendedor", true, true);
                client.WriteLine("Iniciando sincronização de relatorio_vendedor");

                manager.AddLog("Parametros: " + pars.Count, true, true);
                int i = 0;
                pars.ForEach(delegate(String p)
                {
                    manager.AddLog("Parametro " + (++i) + " = " + p, true, true);
                });

                // Only an empty list is rejected here. A missing year makes pars[1] throw, and
                // that error reaches the client through the outer catch.
                if (pars.Count == 0)
                {
                    throw new Exception("Nenhum parâmetro de entrada informado.");
                }

                PostgreConnection connGestor = null;
                using (connGestor = Manager.GetGestorConnectionDao())
                {
                    try
                    {
                        // The seller code comes from the database user record and is written
                        // straight into the SQL, while month and year go in as parameters. Period
                        // is zero-padded to two digits, so March is 03, and the _s columns are the
                        // same sums formatted with a dot and two decimals.
                        Query q = new Query(connGestor,
                                    @"select    cast(cd_base_cliente as dm_varchar20) as cd_base_cliente,
                                                    nm_cliente,
                                                    nr_cpf_cnpj,
                                                    nm_bairro,
                                                    nm_cidade,
                                                    nr_telefone,
                                                    cast(to_char(tp_periodo,'FM00') as dm_varchar2) as tp_periodo,
                                                    cast(nr_ano as dm_varchar4) as nr_ano,
                                                    sum(vl_custo_real) as vl_custo_real,
                                                    sum(vl_venda) as vl_venda,
                                                    avg(pr_mg_liquida) as pr_mg_liquida,
                                                    to_char(sum(vl_custo_real), 'FM999999999.00') as vl_custo_real_s,
                                                    to_char(sum(vl_venda), 'FM999999999.00') as vl_venda_s,
                                                    to_char(avg(pr_mg_liquida), 'FM999999999.00') as pr_mg_liquida_s
                                            from    (
                                                        select o.cd_base_cliente,
                                                                b.nm_base as nm_cliente,
                                                                b.nr_cpf_cnpj,
                                                                cadastro.fn_get_nm_bairro(b.cd_bairro) as nm_bairro,
                                                                cadastro.fn_get_nm_cidade(b.cd_cidade) as nm_cidade,
                                                                cadastro.fn_get_fone(b.cd_base) as nr_telefone,
                                                                (
                                                                select *
                                                                from fn_tp_periodicidade(o.dt_emissao_nota_fiscal, 'M')
                                                                ) as tp_periodo,
                                                                extract(year
                                                        from o.dt_emissao_nota_fiscal) as nr_ano,
                                                            sum(coalesce(i.qt_item_real * i.vl_custo, 0)) as vl_custo_real,
                                                            sum(coalesce(i.vl_total - coalesce(i.vl_total_devolucao, 0) -
                                                                coalesce(i.vl_total_quebra, 0), 0)) as vl_venda,
                                                            (
                                                                select produto.fn_get_margem_liquida(sum(i.vl_custo_faturado), sum
                                                                ((i.vl_venda - i.vl_icms - i.vl_pis_cofins)), sum(i.vl_venda))
                                                            ) as pr_mg_liquida
                                                        from orcamento.vw_orcamento_item i
                                                            join orcamento.tb_orcamento o on (o.cd_orcamento = i.cd_orcamento)
                                                            join cadastro.tb_vendedor v on (v.cd_base_vendedor =
                                                                o.cd_base_vendedor)
                                                            join cadastro.tb_base b on (b.cd_base = o.cd_base_cliente)
                                                        where i.is_visivel = 'S' 
                                                                AND
                                                                 o.cd_base_vendedor = " + usr.cd_vendedor + @"
                                                                AND
                                                               EXTRACT(month FROM o.dt_emissao_nota_fiscal) = :nr_mes
                                                                AND 
                                                                EXTRACT(year FROM o.dt_emissao_nota_fiscal) = :nr_ano_emissao
                                                        group by 1,
                                                                2,
                                                                3,
                                                                4,
                                                                5,
                                                                6,
                                                                7,
                                                                8
                                                        order by nr_ano asc,
                                                        tp_periodo asc
                                                    ) as x
                                            group by 1,
                                                        2,
                                                        3,
                                                        4,
                                                        5,
                                                        6,
                                                        7,
                                                        8
                                            order by nr_ano asc,
                                                        tp_periodo asc,
                                                        2");
                        q.Params.Clear();
                        // A non-numeric month or year makes Convert throw; the inner catch logs it
                        // and rethrows, and the outer catch sends the error to the client.
                        q.Params.Add("nr_mes", DbType.Int32, Convert.ToInt32(pars[0]));
                        q.Params.Add("nr_ano_emissao", DbType.Int32, Convert.ToInt32(pars[1]));

                        IDataReader dr = null;
                        try
                        {
                            dr = q.Open();
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Erro inexperado na solicitação do relatório. Mensagem original: " + ex.Message);
                        }

                        // Line format: COLUMN gives the headers, each ROW uses semicolons between
                        // fields and \n at the end, and FOOTER carries the totals.
                        String sinc = "COLUMN;Nm.Cliente;Data;Vl.Custo;Vl.Venda;%Mg.Liq\n";
                        Decimal vlCusto = 0;
                        Decimal vlVenda = 0;
                        Decimal prLiqui = 0;
                        int cont = 0;

                        while (dr.Read())
                        {

                            //Somar Valores
                            cont++;
                            // Totals add the numeric columns, not the formatted strings sent in
                            // each row.
                            vlCusto = vlCusto + DataReaderHelper.GetDecimal(dr, "vl_custo_real");
                            vlVenda = vlVenda + DataReaderHelper.GetDecimal(dr, "vl_venda");
                            prLiqui = prLiqui + DataReaderHelper.GetDecimal(dr, "pr_mg_liquida");

                            //ROW
                            sinc = sinc + "ROW;" +

                                DataReaderHelper.GetString(dr, "nm_cliente") + ";" +
                                DataReaderHelper.GetString(dr, "tp_periodo") + "/" + DataReaderHelper.GetString(dr, "nr_ano") + ";" +
                                DataReaderHelper.GetString(dr, "vl_custo_real_s") + ";" +
                                DataReaderHelper.GetString(dr, "vl_venda_s") + ";" +
                                DataReaderHelper.GetString(dr, "pr_mg_liquida_s") + "\n";
                        }
                        dr.Close();

                        // The footer appears only when there was at least one row, which also
                        // keeps the average from dividing by zero. For rows with costs 100 and 50
                        // and margins 10 and 20 the footer shows 150.00 cost and a 15.00 margin, a
                        // plain mean that is not weighted by sales.
                        if (cont > 0)
                        {
                            //Media de valores
                            Decimal mgLiqui = prLiqui / cont;

                            //FOOTER
                            sinc = sinc + "FOOTER;" +
                                vlCusto.ToString("n2") + ";" +
                                vlVenda.ToString("n2") + ";" +
                                mgLiqui.ToString("n2") + "\n";
                        }
                        // Sent as one line with embedded newlines; the client splits it into rows.
                        client.WriteLine(sinc, Const.CMD_RELATORIO_DADOS);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogError(ex);
                        throw;
                    }
                    finally
                    {
                        connGestor.Disconnect();
                    }
                }
            }
            catch (Exception ex)
            {
                manager.AddLogError("Erro na solicitação do relatório", ex);
                if (client.Connected)
                {
                    client.WriteError("Erro na solicitação do relatório", ex);
                }
                LogManager.LogError(ex);
            }
            finally
            {
                try
                {
                    manager.AddLog("Fim do comando: 790", true, true);
                }
                finally
                {
                    if (client.Connected)
                    {
                        client.WriteLine("Final na sincronização", Const.CMD_RELATORIO_FINAL);
                    }
                }
            }
        }
        #endregion


        #region Executar Comando RelatorioClienteHistorico
        /// <summary>
        /// Lists the items a customer bought in a date range: pars[0] is a store number (0 or less
        /// means all stores), pars[1] the customer code, and pars[2] and pars[3] the start and end
        /// dates. Matching items are sent as one text table, sorted by product name.
        /// </summary>
        public static void ExecutarComando_RelatorioClienteHistorico(ServerTcpLink client, String cmd, List<String> pars, String rawCmd)
        {
            if (!PodeProcessarComando(client)) return;

            UserActionManager manager = UserActionManager.GetManager(client.UserName);
            try
            {

                manager.AddLine();
                manager.AddLog("Iniciando comando: relatorio_cliente_historico", true, true);
                client.WriteLine("Iniciando sincronização de relatorio_cliente_historico");

                manager.AddLog("Parametros: " + pars.Count, true, true);
                int i = 0;
                pars.ForEach(delegate(String p)
                {
                    manager.AddLog("Parametro " + (++i) + " = " + p, true, true);
                });

                // Only an empty list is rejected; fewer than four parameters throw when pars is
                // indexed below, and that error reaches the client through the outer catch.
                if (pars.Count == 0)
                {
                    throw new Exception("Nenhum parâmetro de entrada informado.");
                }

                PostgreConnection connGestor = null;
                using (connGestor = Manager.GetGestorConnectionDao())
                {
                    try
                    {
                        String wherLoja = "";
                        // A store above zero adds a filter ending in and, which joins onto the
                        // customer condition: 3 gives o.nr_loja = 3 and, while 0 adds nothing.
                        if (Convert.ToInt16(pars[0]) > 0)
                        {
                            wherLoja = " o.nr_loja = " + pars[0] + " and";
                        }

                        // Only orders with situation K in either case are listed, and both the
                        // order and the item must be visible.
                        Query q = new Query(connGestor,
                                    @"select    o.cd_orcamento, 
                                                    o.nr_loja, 
                                                    cadastro.fn_get_nm_loja(o.nr_loja) as nm_loja, 
                                                    o.cd_base_cliente, 
                                                    cadastro.fn_get_nm_base(o.cd_base_cliente) as nm_cliente, 
                                                    o.cd_base_vendedor, 
                                                    cadastro.fn_get_nm_base(o.cd_base_vendedor) as nm_vendedor, 
                                                    o.dt_recebimento, 
                                                    i.cd_codbarra as codbarra, 
                                                    to_char(i.qt_item, 'FM99999') as qt_item, 
                                                    to_char(i.vl_venda, 'FM999999999.00') as venda_unit, 
                                                    i.vl_desconto_devolucao, 
                                                    i.vl_desconto_unitario as vl_desconto, 
                                                    i.vl_frete, 
                                                    i.nr_produto, 
                                                    to_char(i.vl_total, 'FM999999999.00') as total_venda, 
                                                    p.nm_produto as descricao, 
                                                    p.tp_embalagem 
                                            from    orcamento.vw_orcamento_item i 
                                                    join orcamento.tb_orcamento o on (o.cd_orcamento = i.cd_orcamento) 
                                                    join produto.tb_produto p on (p.nr_produto   = i.nr_produto)  
                                            where   (o.tp_situacao = 'K' or o.tp_situacao = 'k') 
                                                    and 
                                                    o.is_visivel = 'S'
                                                    and 
                                                    i.is_visivel = 'S'
                                                    and 
                                                    " + wherLoja + @"
                                                    o.cd_base_cliente = :cd_base_cliente
                                                    and 
                                                    (
                                                        (o.dt_recebimento >= cast(:dt_inicial as timestamp)) 
                                                        and 
                                                        (o.dt_recebimento <= cast(:dt_final as timestamp))
                                                    )
                                            order by p.nm_produto
                                        ");

                        q.Params.Clear();
                        q.Params.Add("cd_base_cliente", DbType.Int32, Convert.ToInt32(pars[1]));
                        // Dates go as text and are cast to timestamp in SQL, so their accepted
                        // format is whatever Postgres can parse; both ends of the range are
                        // inclusive.
                        q.Params.Add("dt_inicial", DbType.String, pars[2]);
                        q.Params.Add("dt_final", DbType.String, pars[3]);

                        IDataReader dr = null;
                        try
                        {
                            dr = q.Open();
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Erro inexperado na solicitação do relatório. Mensagem original: " + ex.Message);
                        }

                        // Same COLUMN and ROW layout as the seller report, but with no footer.
                        String sinc = "COLUMN;COD.BARRAS;DESCRIÇÃO;QTD;VENDA.UNIT;TOT.VENDA\n";
                        while (dr.Read())
                        {
                            //ROW
                            sinc = sinc + "ROW;" +

                                DataReaderHelper.GetValue(dr, "codbarra").ToString() + ";" +
                                DataReaderHelper.GetValue(dr, "descricao").ToString() + ";" +
                                DataReaderHelper.GetString(dr, "qt_item") + ";" +
                                DataReaderHelper.GetString(dr, "venda_unit") + ";" +
                                DataReaderHelper.GetString(dr, "total_venda") + "\n";
                        }
                        dr.Close();
                        // A period with no items still sends the header line, so the client always
                        // gets a table.
                        client.WriteLine(sinc, Const.CMD_RELATORIO_DADOS);
                    }
                    catch (Exception ex)
                    {
                        LogManager.LogError(ex);
                        throw;
                    }
                    finally
                    {
                        connGestor.Disconnect();
                    }
                }
            }
            catch (Exception ex)
            {
                manager.AddLogError("Erro na solicitação do relatório", ex);
                if (client.Connected)
                {
                    client.WriteError("Erro na solicitação do relatório", ex);
                }
                LogManager.LogError(ex);
            }
            finally
            {
                try
                {
                    manager.AddLog("Fim do comando: 790", true, true);
                }
                finally
                {
                    if (client.Connected)
                    {
                        client.WriteLine("Final na sincronização", Const.CMD_RELATORIO_FINAL);
                    }
                }
            }
        }
        #endregion

        #region Executar Comando Rota Dia
        /// <summary>
        /// Saves the seller's daily route from an uploaded SQLite file. The file passes the same
        /// checks, unzip and history copy as the other upload commands. Each rota_dia row then
        /// becomes one call to a database function linking seller, customer and day, with a
        /// confirmation line per row. The first failing row stops the rest.
        /// </summary>
        public static void ExecutarComando_RotaDia(ServerTcpLink client, String cmd, List<String> pars, String rawCmd)
        {
            if (!PodeProcessarComando(client)) return;

            UserActionManager manager = UserActionManager.GetManager(client.UserName);

            try
            {
                manager.AddLine();
                manager.AddLog("Iniciando comando rota dia", true, true);
                client.WriteLine("Iniciando sincronização de rota dia");

                manager.AddLog("Parametros: " + pars.Count, true, true);
                int i = 0;
                pars.ForEach(delegate(String p)
                {
                    manager.AddLog("Parametro " + (++i) + " = " + p, true, true);
                });

                if (pars.Count == 0)
                {
                    throw new Exception("Nenhum parâmetro de entrada informado, é necessário informar o nome do arquivo de rota dia");
                }

                // Joined and checked like the other uploads; a zip must have a .db3 file as its
                // first entry.
                String orig = Manager.Configuracao.ds_root_folder_ftp_local + pars[0];
                manager.AddLog("Arquivo de rota dia na pasta do FTP: " + orig, true, true);
                if (!DentroDaPasta(Manager.Configuracao.ds_root_folder_ftp_local, orig))
                {
                    throw new Exception("Arquivo de rota dia fora da pasta do FTP: " + orig);
                }
                if (!File.Exists(orig))
                {
                    throw new Exception("Arquivo de rota dia não encontrado na pasta do FTP: " + orig);
                }
                if (orig.ToUpper().EndsWith(".ZIP"))
                {
                    ValidarEntradasZip(orig, Manager.Configuracao.ds_root_folder_ftp_local);
                }

                #region Extraindo zip caso for compactado
                if (orig.ToUpper().EndsWith(".ZIP"))
                {
                    using (Ionic.Zip.ZipFile zip = new Ionic.Zip.ZipFile(orig))
                    {                        
                        zip.ExtractAll(Manager.Configuracao.ds_root_folder_ftp_local, ExtractExistingFileAction.OverwriteSilently);
                        IEnumerator<ZipEntry> enmu = zip.Entries.GetEnumerator();
                        if (enmu.MoveNext() && enmu.Current.FileName.ToUpper().EndsWith(".DB3"))
                        {
                            orig = Path.Combine(Manager.Configuracao.ds_root_folder_ftp_local, enmu.Current.FileName);
                        }
                        else
                        {
                            throw new Exception("Não foi localizado nenhum arquivo de dados dentro do zip transmitido ao servidor");
                        }
                    }
                }
                #endregion


                String dest = manager.GetHistRotaDiaFilePath();
                manager.AddLog("Tentar copiar arquivo de rota dia do FTP para pasta de histórico: " + dest, true, true);
                File.Copy(orig, dest, true);

                manager.AddLog("Buscando informações sobre o usuário: " + client.UserName, true, true);
                Usuario usr = Usuario.Find(client.UserName);
                if (usr == null)
                {
                    throw new Exception("Informações sobre o vendedor não encontrada: " + client.UserName);
                }

                if (usr.cd_vendedor == 0)
                {
                    throw new Exception("Código do usuário no Market Gestor para o vendedor não definido: " + client.UserName);
                }

                manager.AddLog("Código de vendedor no Market Gestor: " + usr.cd_vendedor, true, true);

                PostgreConnection connGestor = null;
                SQLiteConnection connMobile = null;
                using (connGestor = Manager.GetGestorConnectionDao())
                {
                    try
                    {
                        using (connMobile = new SQLiteConnection(ConnectionStrings.GetSQLite(dest)))
                        {

                            //Carregar todos as rotas do movel
                            List<RotaDia> rotas = DatabaseLoader.LoadAll<RotaDia>("select * from rota_dia order by nr_dia", connMobile);

                            String query =
                            " select cadastro.fn_set_vendedor_rota_dia(" +
                            ":cd_base_vendedor, " +
                            ":cd_base_cliente, " +
                            ":nr_dia)";

                            // One command is built on the connection's underlying Npgsql
                            // connection and reused for every row; its parameters are cleared at
                            // the start of each pass.
                            using (NpgsqlCommand comando = Manager.GetGestorCommand((NpgsqlConnection)connGestor.Connection))
                            {
                                comando.CommandText = query;

                                foreach (RotaDia rota in rotas)
                                {
                                    try
                                    {
                                        comando.Parameters.Clear();
                                        comando.Parameters.Add(":cd_base_vendedor", NpgsqlTypes.NpgsqlDbType.Integer).Value = usr.cd_vendedor;
                                        comando.Parameters.Add(":cd_base_cliente", NpgsqlTypes.NpgsqlDbType.Integer).Value = rota.cd_cliente;
                                        comando.Parameters.Add(":nr_dia", NpgsqlTypes.NpgsqlDbType.Integer).Value = rota.nr_dia;

                                        // The function's result is not read; only an exception
                                        // counts as failure.
                                        comando.ExecuteNonQuery();

                                        // Confirms each saved row as day-customer, for instance
                                        // 2-153 for customer 153 on day 2.
                                        client.WriteLine(rota.nr_dia + "-" + rota.cd_cliente, Const.CMD_CODE_ROTA_DIA_GRAVADO);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Wrapping and rethrowing ends the loop; calls already
                                        // executed for earlier rows are not undone here, and the
                                        // message names the seller, day and customer that failed.
                                        throw new Exception("Erro inexperado ao sincronizar rotas diária: Ven.:" + usr.cd_vendedor + ", Dia: " + rota.nr_dia + ", Cliente: " + rota.cd_cliente + ".\n\rMensagem original: " + ex.Message);
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        connGestor.Disconnect();
                    }
                }

            }
            catch (Exception ex)
            {
                manager.AddLogError("Erro ao efetuar sincronização da rota diária", ex);
                if (client.Connected)
                {
                    client.WriteError("Erro ao efetuar sincronização da rota diária", ex);
                }
                LogManager.LogError(ex);
            }
            finally
            {
                try
                {
                    manager.AddLog("Fim do comando rota dia", true, true);
                }
                finally
                {
                    if (client.Connected)
                    {
                        // Sent from finally, so the client gets the final code after success or
                        // after the error reply.
                        client.WriteLine("Final da sincronização de rota diária", Const.CMD_CODE_ROTA_DIA_FINAL);
                    }
                }
            }

        }
        #endregion

        #endregion

    }
}
