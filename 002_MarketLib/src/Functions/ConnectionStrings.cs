namespace Market.Lib.Functions
{
    /// <summary>
    /// Strings de conexão dos bancos
    /// </summary>
    public static class ConnectionStrings
    {
        /// <summary>
        /// SQLite (System.Data.SQLite) do arquivo informado
        /// </summary>
        public static string GetSQLite(string path)
        {
            return "Data Source=" + path + ";Version=3;";
        }

        /// <summary>
        /// PostgreSQL (Npgsql)
        /// </summary>
        public static string GetPostgre(string server, string database, string user, string password, int port, bool pooling)
        {
            return "Server=" + server + ";Port=" + port + ";Database=" + database + ";User Id=" + user + ";Password=" + password + ";Pooling=" + (pooling ? "true" : "false") + ";";
        }
    }
}
