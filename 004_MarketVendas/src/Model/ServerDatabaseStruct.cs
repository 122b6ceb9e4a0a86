using Market.Vendas.Control;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Market.Vendas.Model {
    /// <summary>
    /// Creates the server's own SQLite database, or brings an older file up to date, with the
    /// columns that Configuracao and Usuario read and write.
    /// </summary>
    public static class ServerDatabaseStruct {
        /// <summary>
        /// Each row holds a column name and its SQL type. Renaming an entry adds a new column and
        /// leaves the old one in place.
        /// </summary>
        private static readonly string[,] configuracao = {
            { "nr_porta_servidor", "integer" },
            { "ds_endereco_ftp_local", "varchar(100)" },
            { "ds_endereco_ftp_externo", "varchar(100)" },
            { "nr_porta_ftp", "integer" },
            { "nm_usuario_ftp", "varchar(50)" },
            { "ds_senha_ftp", "varchar(50)" },
            { "ds_root_folder_ftp", "varchar(200)" },
            { "ds_root_folder_ftp_local", "varchar(200)" },
            { "ds_servidor_banco", "varchar(100)" },
            { "nm_banco", "varchar(50)" },
            { "nr_porta_banco", "integer" },
            { "nm_usuario_banco", "varchar(50)" },
            { "ds_senha_banco", "varchar(50)" }
        };

        /// <summary>
        /// The not null columns carry defaults because SQLite requires a non-null default when add
        /// column adds a not null column to an existing table. Existing rows then get 0.
        /// </summary>
        private static readonly string[,] usuario = {
            { "nm_usuario", "varchar(50)" },
            { "ds_senha", "varchar(50)" },
            { "cd_vendedor", "integer not null default 0" },
            { "is_todos_clientes", "boolean not null default 0" },
            { "is_habilita_pauta_supervisor", "boolean not null default 0" }
        };

        public static void Syncronize() {
            using (SQLiteConnection conn = Manager.GetServerConnection()) {
                try {
                    // The tables are handled in this order on one connection, and the finally
                    // closes it even if a statement fails.
                    Syncronize(conn, "configuracao", configuracao);
                    Syncronize(conn, "usuario", usuario);
                } finally {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Creates the table when it is missing, otherwise adds each column it lacks.
        /// </summary>
        private static void Syncronize(SQLiteConnection conn, string table, string[,] columns) {
            List<string> existentes = new List<string>();
            using (SQLiteCommand cmd = Manager.GetSQLiteCommand(conn, "pragma table_info(" + table + ")")) {
                using (SQLiteDataReader reader = cmd.ExecuteReader()) {
                    while (reader.Read()) {
                        // Names are lowercased before matching, which only works because every
                        // name in both lists is lowercase.
                        existentes.Add(reader["name"].ToString().ToLower());
                    }
                }
            }
            List<string> sqls = new List<string>();
            string create = "";
            for (int i = 0; i < columns.GetLength(0); i++) {
                string column = columns[i, 0] + " " + columns[i, 1];
                create += (create == "" ? "" : ", ") + column;
                // Alters are queued only when the table exists and the column is missing. For
                // example, a usuario table with only nm_usuario and ds_senha gets three:
                // cd_vendedor, is_todos_clientes and is_habilita_pauta_supervisor.
                if (existentes.Count > 0 && !existentes.Contains(columns[i, 0])) {
                    sqls.Add("alter table " + table + " add column " + column);
                }
            }
            if (existentes.Count == 0) {
                sqls.Add("create table " + table + " (" + create + ")");
            }
            foreach (string sql in sqls) {
                using (SQLiteCommand cmd = Manager.GetSQLiteCommand(conn, sql)) {
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
