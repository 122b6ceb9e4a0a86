/*
 * Static access point for settings and database connections. Two settings objects are loaded
 * lazily on first read and cached in static fields. One comes from Configuracao.Load. The other
 * comes from MarketVendasServerConfig.xml in the application folder, or from defaults when that
 * file is absent. The cached Configuracao supplies the PostgreSQL Gestor connections, and the XML
 * settings give the path of the server SQLite database. SQLite and Npgsql connections come back
 * already open, and the caller must dispose them.
 */
using Market.Lib.Functions;
using System.Data.SQLite;
using Npgsql;
using Market.Vendas.Model.Entity;
using Market.Vendas.Model;
using System.IO;

namespace Market.Vendas.Control{
    public static class Manager{
        #region Properties
        private static Configuracao configuracao;
        private static ConfiguracaoXML configuracaoXML;

        public static Configuracao Configuracao{
            get{
                if(configuracao == null){
                    configuracao = Configuracao.Load();
                }
                return configuracao;
            }
        }

        /// <summary>
        /// Read once: when the file is missing the defaults are cached, and nothing in this class
        /// resets that cache, so a file created later is seen only after a restart.
        /// </summary>
        public static ConfiguracaoXML ConfiguracaoXML{
            get{
                if(configuracaoXML == null){
                    string file = Util.AppDir + "MarketVendasServerConfig.xml";
                    if(System.IO.File.Exists(file)){
                        configuracaoXML = ConfiguracaoXML.Load(file);
                    }else{
                        configuracaoXML = ConfiguracaoXML.Default();
                    }
                }
                return configuracaoXML;
            }
        }
        #endregion

        #region Users
        /// <summary>
        /// Drops only the cached Configuracao, so the next read reloads it; the XML settings stay
        /// cached.
        /// </summary>
        public static void ClearCashConfiguracao() {
            configuracao = null;
        }
        #endregion

        #region SQLite
        /// <summary>
        /// An open failure propagates; on success the caller owns the open connection.
        /// </summary>
        public static SQLiteConnection GetSQLiteConnection(string path) {
            SQLiteConnection conn = new SQLiteConnection(ConnectionStrings.GetSQLite(path));
            conn.Open();
            return conn;
        }

        public static SQLiteCommand GetSQLiteCommand(SQLiteConnection conn) {
            SQLiteCommand cmd = conn.CreateCommand();
            // System.Data.SQLite gives up at once on a locked database with a timeout of 0 and counts
            // the timeout in milliseconds, so the largest that fits (about 24 days) waits for the lock.
            cmd.CommandTimeout = int.MaxValue / 1000;
            return cmd;
        }

        public static SQLiteCommand GetSQLiteCommand(SQLiteConnection conn, string sql) {
            SQLiteCommand cmd = GetSQLiteCommand(conn);
            cmd.CommandText = sql;
            return cmd;
        }
        #endregion
        #region Server
        public static string SQLiteServerPath {
            get {
                return ConfiguracaoXML.Database.Path;
            }
        }

        public static SQLiteConnection GetServerConnection() {
            return GetSQLiteConnection(SQLiteServerPath);
        }
        #endregion

        #region Gestor
        /// <summary>
        /// Reads Configuracao on each call, so values reloaded after ClearCashConfiguracao take
        /// effect for new connections.
        /// </summary>
        static string GetGestorStringConnection() {
            return ConnectionStrings.GetPostgre(Configuracao.ds_servidor_banco, Configuracao.nm_banco, Configuracao.nm_usuario_banco, Configuracao.ds_senha_banco, Configuracao.nr_porta_banco,true);
        }

        /// <summary>
        /// An error while setting the application name is swallowed, so the connection is returned
        /// regardless.
        /// </summary>
        public static Lib.Persistence.Database.SGDB.Postgre.PostgreConnection GetGestorConnectionDao() {
            Lib.Persistence.Database.SGDB.Postgre.PostgreConnection gestorConnection = new Lib.Persistence.Database.SGDB.Postgre.PostgreConnection(GetGestorStringConnection());
            try {
                gestorConnection.SetApplicationName(Const.POSTGRES_APP_NAME);
            } catch {
            }
            return gestorConnection;
        }

        public static NpgsqlConnection GetPostgresConnectionNpgsql(string server, string database, string user, string password, int port, string appName = "") {
            NpgsqlConnection conn = new NpgsqlConnection(ConnectionStrings.GetPostgre(server, database, user, password, port,true));
            conn.Open();

            // Runs only when the version check for "9" passes. Example: appName "Sync" sets
            // 'Market Vendas Server - Sync', and a blank appName sets just 'Market Vendas Server'.
            // Errors in this step are ignored; only a failure to open the connection reaches the
            // caller.
            try {
                if(PostgreUtils.IsServerVersion(conn, "9", true)) {
                    using(NpgsqlCommand c = GetGestorCommand(conn)) {
                        c.CommandText = "set application_name = 'Market Vendas Server" + (StringHelper.IsEmpty(appName, true) ? "" : " - " + appName) + "'";
                        c.ExecuteNonQuery();
                    }   
                }
            } catch {

            }
            return conn;
        }

        public static NpgsqlConnection GetGestorConnectionNpgsql(string appName = "") {
            return GetPostgresConnectionNpgsql(Configuracao.ds_servidor_banco, Configuracao.nm_banco, Configuracao.nm_usuario_banco, Configuracao.ds_senha_banco, Configuracao.nr_porta_banco, appName);
        }

        public static NpgsqlCommand GetGestorCommand(NpgsqlConnection conn) {
            NpgsqlCommand cmd = conn.CreateCommand();
            // A timeout of 0 makes Npgsql wait without limit, so long Gestor functions are not cut
            // off.
            cmd.CommandTimeout = 0;
            return cmd;
        }
        #endregion

        /// <summary>
        /// Creates the Logs folder when missing so callers can write to the returned path directly.
        /// </summary>
        public static string GetLogDir() {
            string dir = System.IO.Path.Combine(Util.AppDir, "Logs");
            if(!Directory.Exists(dir)) {
                Directory.CreateDirectory(dir);

            }
            return dir;
        }
        
    }
}
