using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Market.Lib.Functions;
using Market.Vendas.Control;
using Market.Vendas.Engine;
using Market.Vendas.Model;
using Market.Vendas.Model.Entity;
using Npgsql;
using Xunit;

namespace Tests.Commands
{
    /// <summary>
    /// Runs on its own, after the parallel collections: the service and the configuration are static.
    /// </summary>
    [CollectionDefinition("Comandos", DisableParallelization = true)]
    public class ComandosCollection : ICollectionFixture<ComandosFixture> { }

    /// <summary>
    /// The stand-in back office freshly loaded, a server database with the configuration and the
    /// seller in a temp folder, and the service started once on a free port.
    /// </summary>
    public class ComandosFixture : IDisposable
    {
        public const string Usuario = "movel10";
        public const string Senha = "Senha10";
        public const string PgConn = "Host=127.0.0.1;Port=5432;Database=gestor;Username=market;Password=market;Pooling=false";

        public string Pasta { get; private set; }
        public string PastaFtp { get; private set; }
        public int Porta { get; private set; }
        private readonly string bancoAnterior;

        public ComandosFixture()
        {
            Process load = Process.Start(new ProcessStartInfo("bash", "\"" + Util.AppDir + "../../../../stubs/gestor/load.sh\"") { UseShellExecute = false, RedirectStandardOutput = true });
            load.StandardOutput.ReadToEnd();
            load.WaitForExit();
            Assert.Equal(0, load.ExitCode);
            NpgsqlConnection.ClearAllPools();

            Pasta = Path.Combine(Path.GetTempPath(), "mvs-cmd-" + Guid.NewGuid().ToString("N"));
            PastaFtp = Path.Combine(Pasta, "ftp");
            Directory.CreateDirectory(PastaFtp);
            bancoAnterior = Manager.ConfiguracaoXML.Database.Path;
            Manager.ConfiguracaoXML.Database.Path = Path.Combine(Pasta, "MarketVendasServer.db3");
            ServerDatabaseStruct.Syncronize();

            Porta = FtpServerFixture.FreePort();
            new Configuracao
            {
                nr_porta_servidor = Porta, ds_endereco_ftp_local = "127.0.0.1", ds_endereco_ftp_externo = "localhost", nr_porta_ftp = 2121,
                nm_usuario_ftp = "movel", ds_senha_ftp = "ftp-senha", ds_root_folder_ftp = "/movel", ds_root_folder_ftp_local = PastaFtp,
                ds_servidor_banco = "127.0.0.1", nm_banco = "gestor", nr_porta_banco = 5432, nm_usuario_banco = "market", ds_senha_banco = "market"
            }.Persist();
            new Usuario { nm_usuario = Usuario, ds_senha = Senha, cd_vendedor = 10, Novo = true }.Persist();
            // Found by Usuario.Find(" ") if the blank name were ever looked up.
            new Usuario { nm_usuario = " ", ds_senha = " ", cd_vendedor = 10, Novo = true }.Persist();
            Manager.ClearCashConfiguracao();
            // The update checks that the gate and "update" start go to 127.0.0.1, where nothing listens.
            Manager.ConfiguracaoXML.Update.FtpAddress = "ftp://127.0.0.1:" + FtpServerFixture.FreePort() + "/";
            ServiceManager.InicializarServicos(false);
            Assert.True(ServiceManager.ServicosExecutando());
        }

        public void Dispose()
        {
            ServiceManager.FinalizarServicos();
            Manager.ConfiguracaoXML.Database.Path = bancoAnterior;
            Manager.ClearCashConfiguracao();
            try { Directory.Delete(UserActionManager.GetManager(Usuario).RootFolder, true); } catch { }
            try { Directory.Delete(Pasta, true); } catch { }
        }

        /// <summary>The seller's folder (logs, movel_info, history copies).</summary>
        public string PastaUsuario { get { return UserActionManager.GetManager(Usuario).RootFolder; } }

        /// <summary>A device connected and logged in as the seller.</summary>
        public Movel Login()
        {
            Movel m = new Movel(Porta);
            m.Ate("1000 Favor");
            m.Enviar("user " + Usuario);
            m.Ate("5000 OK");
            m.Enviar("pass " + Senha);
            Assert.Contains("1101 Autenficado", m.Ate("1000 Bem vindo"));
            return m;
        }

        /// <summary>First column of the first row (null for none) of SQL on the back office, @p0.. for the values.</summary>
        public static object Pg(string sql, params object[] valores)
        {
            using (NpgsqlConnection c = new NpgsqlConnection(PgConn))
            {
                c.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand(sql, c))
                {
                    for (int i = 0; i < valores.Length; i++)
                        cmd.Parameters.AddWithValue("p" + i, valores[i]);
                    object r = cmd.ExecuteScalar();
                    return r == DBNull.Value ? null : r;
                }
            }
        }

        public static void Parametro(string nome, string valor)
        {
            Pg("update sistema.tb_parametro set vl_parametro = @p1 where nm_parametro = @p0", nome, valor);
        }

        /// <summary>A device file (SQLite) in the local FTP folder, made by the statements given.</summary>
        public string Arquivo(string nome, params string[] sqls)
        {
            string path = Path.Combine(PastaFtp, nome);
            using (SQLiteConnection c = new SQLiteConnection("Data Source=" + path))
            {
                c.Open();
                foreach (string sql in sqls)
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, c))
                        cmd.ExecuteNonQuery();
            }
            return path;
        }

        public static string Valores(params object[] v)
        {
            return "(" + string.Join(", ", v.Select(x => x == null ? "null" : x is string ? "'" + x + "'" : Convert.ToString(x, CultureInfo.InvariantCulture))) + ")";
        }
    }

    /// <summary>The device's side of the line protocol: lines end in \n, replies are "CODE text".</summary>
    public class Movel : IDisposable
    {
        private readonly TcpClient tcp;
        private readonly StreamReader leitor;

        public Movel(int porta)
        {
            for (int i = 0; tcp == null; i++)
            {
                try { tcp = new TcpClient("127.0.0.1", porta); }
                catch (SocketException) { if (i == 50) throw; Thread.Sleep(100); }
            }
            tcp.ReceiveTimeout = 30000;
            leitor = new StreamReader(tcp.GetStream(), Encoding.UTF8);
        }

        public void Enviar(string linha)
        {
            byte[] b = Encoding.UTF8.GetBytes(linha + "\n");
            tcp.GetStream().Write(b, 0, b.Length);
        }

        /// <summary>Set once the server has closed the connection.</summary>
        public bool Encerrado { get; private set; }

        public string Linha()
        {
            try
            {
                string l = leitor.ReadLine();
                Encerrado = l == null;
                return l;
            }
            catch (IOException e)
            {
                SocketException s = e.InnerException as SocketException;
                Encerrado = s == null || s.SocketErrorCode != SocketError.TimedOut;
                return null;
            }
        }

        /// <summary>Lines up to and including the first that starts with the prefix; all lines to the end when none does.</summary>
        public List<string> Ate(string prefixo)
        {
            List<string> linhas = new List<string>();
            for (string l = Linha(); l != null; l = Linha())
            {
                linhas.Add(l);
                if (prefixo != null && l.StartsWith(prefixo)) break;
            }
            return linhas;
        }

        /// <summary>Sends a command and reads its reply up to the line that starts with fim.</summary>
        public List<string> Comando(string linha, string fim)
        {
            Enviar(linha);
            return Ate(fim);
        }

        public void Dispose()
        {
            tcp.Close();
        }
    }
}
