/*
 * Builds a fresh SQLite database file for one salesperson's mobile device by copying rows from the
 * back-office PostgreSQL database, table by table. CreateDataBase first runs the create statements
 * from SQLProvider. Then, for each MobileTable value with a non-empty select, it reads all rows
 * into memory and inserts them through one reusable SQLite command inside a per-table transaction.
 * Along the way it sends status and progress lines to the socket with the Const GERAR codes.
 * SetGestorParameters binds the salesperson code into any select that names :cd_base_vendedor, and
 * MobileTableHelper supplies the table name shown in status lines.
 */
using Market.Lib.Socket;
using Market.Vendas.Model.Entity;
using Market.Vendas.Model.Gestor;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace Market.Vendas.Control {
    /// <summary>
    /// Describes one column. TypeStatement renders the type part of a column definition, without
    /// the column name.
    /// </summary>
    public struct FieldInfo {
        public string Name;
        public DbType Type;
        public int Size;
        public bool NotNull;

        /// <summary>
        /// A String with Size 60 and NotNull gives "varchar(60) not null", and a nullable Int32
        /// gives "integer". Size is used only for String, and any DbType not listed throws. Trim
        /// removes the leading space that each case adds.
        /// </summary>
        public string TypeStatement {
            get {
                string result = "";
                switch (this.Type) {
                    case DbType.Int32: result += " integer"; break;
                    case DbType.String: result += " varchar(" + this.Size + ")"; break;
                    case DbType.Decimal: result += " decimal"; break;
                    case DbType.Boolean: result += " boolean"; break;
                    case DbType.Date: result += " date"; break;
                    case DbType.DateTime: result += " datetime"; break;
                    case DbType.Binary: result += " blob"; break;
                    default: throw new Exception("Tipo inexperado para obter o comando sql: " + Type.ToString());
                }

                if (NotNull) {
                    result += " not null";
                }

                return result.Trim();
            }
        }

        public FieldInfo(string name, DbType type, int size, bool notNull) {
            Name = name;
            Type = type;
            Size = size;
            NotNull = notNull;
        }
    }

    public class MobileDataBase : IDisposable {
        public const int MOVEL_VERSAO_BANCO_DADOS = 15;
        private Usuario Usuario { get; set; }
        private ServerTcpLink socket;
        private string savePath;
        private UserActionManager manager;

        /// <summary>
        /// The user is looked up once here. The result supplies both the PostgreSQL connection name
        /// and the salesperson parameter value.
        /// </summary>
        public MobileDataBase(string nm_usuario, string savePath, ServerTcpLink socket, UserActionManager manager) {
            Usuario = Usuario.Find(nm_usuario);
            this.savePath = savePath;
            this.socket = socket;
            this.manager = manager;
        }

        /// <summary>
        /// Only drops the user reference; the socket and manager passed in are not closed here.
        /// </summary>
        public void Dispose() {
            Usuario = null;
        }


        /// <summary>
        /// Entry point that creates an instance, runs the generation with the given progress flag
        /// and disposes the instance.
        /// </summary>
        public static void CreateDataBase(string nm_usuario, string savePath, ServerTcpLink socket, bool showProgress, UserActionManager manager) {
            using (MobileDataBase database = new MobileDataBase(nm_usuario, savePath, socket, manager)) {
                database.CreateDataBase(showProgress);
            }
        }        

        /// <summary>
        /// Any existing file at savePath is deleted first, so no rows from an earlier generation
        /// survive in the new database.
        /// </summary>
        public void CreateDataBase(bool showProgress) {
            var last_progress = 0;

            ParametroMovel.Load(Usuario);

            if (File.Exists(this.savePath)) {
                File.Delete(this.savePath);
            }

            using (var sqlite_db = Manager.GetSQLiteConnection(this.savePath)) {
                try {
                    using (var sql_lite_cmd = Manager.GetSQLiteCommand(sqlite_db)) {
                        // Create statements run before any insert, so every table exists when the
                        // copy loop starts.
                        foreach (var item in SQLProvider.GetCreateStatements()) {
                            sql_lite_cmd.CommandText = item;
                            sql_lite_cmd.ExecuteNonQuery();
                        }

                        using (var postgres = Manager.GetGestorConnectionNpgsql(this.Usuario != null ? this.Usuario.nm_usuario : "")) {
                            try {
                                using (var npg_cmd = Manager.GetGestorCommand(postgres)) {
                                    int index = 1;
                                    // Total shown in the "[index/count]" status text. Index
                                    // advances only for tables with a non-empty select, so the
                                    // third exported table shows "name [3/count]".
                                    int count = SQLProvider.GetMobileTableSQLCount();

                                    // Walks every MobileTable value in enum order. Receber reuses
                                    // the Cliente select, so its outer rows are clients, and only
                                    // the debit rows fetched per client are inserted.
                                    foreach (MobileTable table in Enum.GetValues(typeof(MobileTable))) {
                                        string select_statement = SQLProvider.GetSelectStatement(table == MobileTable.Receber ? MobileTable.Cliente : table, Usuario);
                                        // An empty select skips the table entirely: no status
                                        // line, no insert and no index increment.
                                        if (select_statement != "") {
                                            if (socket != null) {
                                                socket.WriteLine(table.GetTableName() + " [" + index + "/" + count + "]", Const.CMD_CODE_GERAR_STATUS);
                                            }

                                            index++;

                                            npg_cmd.CommandText = select_statement;
                                            // Parameters are rebound after CommandText is set,
                                            // because SetGestorParameters scans the text to decide
                                            // which parameters to add.
                                            SetGestorParameters(npg_cmd);
                                            sql_lite_cmd.CommandText = SQLProvider.GetInsertStatement(table);

                                            manager.AddLog("Tabela: " + table.ToString(), true, true);
                                            manager.AddLog("Comando SELECT: " + npg_cmd.CommandText, true, true);
                                            manager.AddLog("Comando INSERT: " + sql_lite_cmd.CommandText, true, true);

                                            using (var npg_dr = npg_cmd.ExecuteReader()) {
                                                manager.AddLog("Leitura OK", true, true);

                                                // Cleared because the insert statement changed with
                                                // the table; SetParameters fills the collection
                                                // again for each row.
                                                sql_lite_cmd.Parameters.Clear();

                                                manager.AddLog("DataTable.Load >>> Inicio", true, true);
                                                // All rows are loaded into memory and the reader is
                                                // closed before inserting. This frees the PostgreSQL
                                                // connection, which the Receber branch needs for its
                                                // per-client debit queries, since Npgsql allows one
                                                // open reader per connection.
                                                DataTable dt = new DataTable();
                                                dt.Load(npg_dr);
                                                npg_dr.Close();
                                                manager.AddLog("DataTable.Load >>> Fim", true, true);

                                                // Reset for each table, so each table's progress
                                                // starts from zero.
                                                last_progress = 0;

                                                // One transaction per table groups its inserts. The
                                                // commit sits in finally, so rows inserted before an
                                                // exception are still committed, and the exception
                                                // then propagates out of CreateDataBase.
                                                SQLiteTransaction t = sqlite_db.BeginTransaction();
                                                try {
                                                    manager.AddLog("Linhas a processar >>> " + dt.Rows.Count, true, true);

                                                    for (int i = 0; i < dt.Rows.Count; i++) {
                                                        DataRow row = dt.Rows[i];

                                                        if (table == MobileTable.Receber) {
                                                            using (var npg_cmd_receber = Manager.GetGestorCommand(postgres)) {
                                                                // Convert.ToInt32 throws if a client row has a null
                                                                // cd_cliente.
                                                                var cdCliente = Convert.ToInt32(row["cd_cliente"]);

                                                                npg_cmd_receber.CommandText = SQLProvider.GetSelectConsultaDebitos(cdCliente);
                                                                // Npgsql measures CommandTimeout in seconds.
                                                                npg_cmd_receber.CommandTimeout = 300000;
                                                                SetGestorParameters(npg_cmd_receber);

                                                                using (var npg_dr_receber = npg_cmd_receber.ExecuteReader()) {
                                                                    DataTable dt_receber = new DataTable();
                                                                    dt_receber.Load(npg_dr_receber);
                                                                    npg_dr_receber.Close();

                                                                    for (int r = 0; r < dt_receber.Rows.Count; r++) {
                                                                        DataRow row_receber = dt_receber.Rows[r];
                                                                        // Each debit row is inserted with the Receber
                                                                        // parameter layout. A client with no debits inserts
                                                                        // nothing.
                                                                        SQLProvider.SetParameters(table, sql_lite_cmd.Parameters, row_receber);
                                                                        sql_lite_cmd.ExecuteNonQuery();
                                                                    }
                                                                }
                                                            }
                                                        } else {
                                                            SQLProvider.SetParameters(table, sql_lite_cmd.Parameters, row);
                                                            sql_lite_cmd.ExecuteNonQuery();
                                                        }

                                                        //Atualiza o progresso no celular
                                                        if (socket != null && showProgress) {
                                                            // With 40 rows, i=0 gives 2 and is sent, and i=1
                                                            // gives 5, a rise of 3, so it is skipped. i=2 gives
                                                            // 7, a rise of 5, so it is sent, and i=39 gives 100.
                                                            // The first and last rows are always sent, and other
                                                            // rows only after a rise of at least 5 points. An
                                                            // empty table never enters the loop, so there is no
                                                            // division by zero.
                                                            int prog = ((i + 1) * 100) / (dt.Rows.Count);
                                                            if (i == 0 || i == (dt.Rows.Count - 1) || ((prog - last_progress) >= 5)) {
                                                                socket.WriteLine(prog.ToString(), Const.CMD_CODE_GERAR_PROGRESSO);
                                                                last_progress = prog;
                                                            }
                                                        }
                                                    }

                                                    manager.AddLog("Todas as linhas processadas", true, true);
                                                } finally {
                                                    t.Commit();
                                                    manager.AddLog("Commit realizado com sucesso", true, true);
                                                }

                                                //Envia us status, para finalizar os status anteriores na foma correta, assim n da problema no progress
                                                if (socket != null) {
                                                    socket.WriteLine("OK", Const.CMD_CODE_GERAR_PROGRESSO);
                                                }
                                            }
                                        }
                                    }
                                }
                            } finally {
                                postgres.Close();
                            }
                        }

                        if (socket != null) {
                            // Sent only after every table has committed; an exception earlier
                            // means the client never receives this code.
                            socket.WriteLine("Geração conluída", Const.CMD_CODE_GERAR_CONCLUIDO);
                        }
                    }
                } finally {
                    sqlite_db.Close();
                }
            }
        }

        /// <summary>
        /// Adds only the parameters whose ":name" appears in the command text, compared in upper
        /// case, each as an integer. A select with no placeholder gets no parameters.
        /// </summary>
        private void SetGestorParameters(NpgsqlCommand cmd) {
            cmd.Parameters.Clear();
            var dict = this.GetGestorParamsDictionaty(this.Usuario);

            string commandText = cmd.CommandText.ToUpper();
            foreach (var param in dict) {
                if (commandText.IndexOf(":" + param.Key.ToUpper()) > -1) {
                    cmd.Parameters.Add(param.Key, NpgsqlDbType.Integer).Value = param.Value;
                }
            }
        }

        /// <summary>
        /// cd_base_vendedor is the only parameter, and it takes the user's cd_vendedor.
        /// </summary>
        private Dictionary<string, object> GetGestorParamsDictionaty(Usuario user) {
            return new Dictionary<string, object>() {
                { "cd_base_vendedor", user.cd_vendedor }
            };
        }
    }

    public static class MobileTableHelper {
        /// <summary>
        /// Gives the name used in the status lines sent during generation. A value with no case
        /// here throws, so a new MobileTable member needs a case.
        /// </summary>
        public static string GetTableName(this MobileTable table) {
            switch (table) {
                case MobileTable.Cliente: return "cliente";
                case MobileTable.ClientePlanoPgto: return "cliente_plano_pgto";
                case MobileTable.Produto: return "produto";
                case MobileTable.ProdutoFoto: return "produto_foto";
                case MobileTable.ProdutoGrupo: return "produto_grupo";
                case MobileTable.PlanoPgto: return "plano_pgto";
                case MobileTable.PrecoAcrescimo: return "preco_acrescimo";
                case MobileTable.Receber: return "receber";
                case MobileTable.Parametro: return "parametro";
                case MobileTable.Comissao: return "comissao";
                case MobileTable.Flex: return "flex";
                case MobileTable.Pauta: return "pauta";
                case MobileTable.PautaItem: return "pauta_item";
                case MobileTable.RotaDia: return "rota_dia";
                case MobileTable.HistoricoVenda: return "historico_venda";
                case MobileTable.ProdutoPanfleto: return "produto_panfleto";
                case MobileTable.GradeClassificacao: return "grade_classificacao";
                default: throw new Exception("Tabela inexperada para obter o nome: " + table.ToString());
            }
        }
    }
}
