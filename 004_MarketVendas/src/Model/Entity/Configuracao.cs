/*
 * Holds the sales server's settings: its port, the FTP addresses, credentials and root folders,
 * and the login for the Market Gestor PostgreSQL database. Load reads the first row of the local
 * SQLite table configuracao, or returns an all-empty instance when the table has no row. Persist
 * replaces the table content with this instance's values. GetServerConfigErrorStatus checks the
 * fields in a fixed order and then tries to open a Gestor connection, returning the first problem
 * found as text, or null when none is found.
 */
using Market.Lib.Functions;
using Market.Vendas.Control;
using Npgsql;
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Market.Vendas.Model.Entity {
    public class Configuracao {
        #region Propriedades
        /// <summary>
        /// Server port; GetServerConfigErrorStatus accepts only values of 1024 or more.
        /// </summary>
        public int nr_porta_servidor { get; set; }
        public string ds_endereco_ftp_local { get; set; }
        public string ds_endereco_ftp_externo { get; set; }
        public int nr_porta_ftp { get; set; }
        public string nm_usuario_ftp { get; set; }
        public string ds_senha_ftp { get; set; }
        /// <summary>
        /// Remote root folder, passed through FtpUtils.DirBarra on load, while the local root
        /// folder below goes through DirectoryUtils.DirBarra.
        /// </summary>
        public string ds_root_folder_ftp { get; set; }
        public string ds_root_folder_ftp_local { get; set; }
        public string ds_servidor_banco { get; set; }
        public string nm_banco { get; set; }
        public int nr_porta_banco { get; set; }
        public string nm_usuario_banco { get; set; }
        public string ds_senha_banco { get; set; }
        #endregion

        /// <summary>
        /// Every string starts empty and every port at zero, so a new instance fails the very first
        /// validation check (port 0 is not above 1023).
        /// </summary>
        public Configuracao() {
            nr_porta_servidor = 0;
            ds_endereco_ftp_local = "";
            ds_endereco_ftp_externo = "";
            nr_porta_ftp = 0;
            nm_usuario_ftp = "";
            ds_senha_ftp = "";
            ds_servidor_banco = "";
            nm_banco = "";
            nr_porta_banco = 0;
            nm_usuario_banco = "";
            ds_senha_banco = "";
            ds_root_folder_ftp = "";
            ds_root_folder_ftp_local = "";
        }

        /// <summary>
        /// Checks run in order and the first failure wins; for example, port 8080 with an empty FTP
        /// user returns the incomplete FTP message without looking at the database fields. The two
        /// root folders are never checked.
        /// </summary>
        public string GetServerConfigErrorStatus() {
            // Rejects 0 to 1023 and any negative value, which also covers a port that was never
            // set.
            if (nr_porta_servidor <= 1023) {
                return "A porta do servidor deve ser maior ou igual a 1024!";
            }
            if (StringHelper.IsEmpty(ds_endereco_ftp_externo) || StringHelper.IsEmpty(ds_endereco_ftp_local) || nr_porta_ftp == 0 || StringHelper.IsEmpty(nm_usuario_ftp) || StringHelper.IsEmpty(ds_senha_ftp)) {
                return "Configurações de FTP incompletas!";
            }
            // Any one empty database field, or port 0, yields the incomplete Market Gestor
            // settings message.
            if (StringHelper.IsEmpty(ds_servidor_banco) || StringHelper.IsEmpty(nm_banco)|| nr_porta_banco == 0|| StringHelper.IsEmpty(nm_usuario_banco) || StringHelper.IsEmpty(ds_senha_banco)) {
                return "Configurações de acesso ao Market Gestor incompletas!";
            }
            // Any exception raised while getting the Gestor connection is turned into its message
            // text, so the caller gets a readable error instead of a throw.
            try {
                using (NpgsqlConnection conn = Manager.GetGestorConnectionNpgsql("")) {
                    conn.Close();
                }
            } catch (Exception ex) {
                return ex.Message;
            }
            // Null is the only value that means every check passed.
            return null;
        }

        /// <summary>
        /// Root folders are normalized with DirBarra as they are read, so callers get them in the
        /// form those helpers produce.
        /// </summary>
        public static Configuracao Load() {
            using (System.Data.SQLite.SQLiteConnection conn = Manager.GetServerConnection()) {
                try {
                    using (System.Data.SQLite.SQLiteDataReader reader = Manager.GetSQLiteCommand(conn, "select * from configuracao").ExecuteReader()) {
                        // Only the first row is read; any further rows are ignored.
                        if (reader.Read()) {
                            return new Configuracao {
                                nr_porta_servidor = DataReaderHelper.GetInt(reader, "nr_porta_servidor"),
                                ds_endereco_ftp_local = DataReaderHelper.GetString(reader, "ds_endereco_ftp_local"),
                                ds_endereco_ftp_externo = DataReaderHelper.GetString(reader, "ds_endereco_ftp_externo"),
                                nr_porta_ftp = DataReaderHelper.GetInt(reader, "nr_porta_ftp"),
                                nm_usuario_ftp = DataReaderHelper.GetString(reader, "nm_usuario_ftp"),
                                ds_senha_ftp = DataReaderHelper.GetString(reader, "ds_senha_ftp"),
                                ds_root_folder_ftp = FtpUtils.DirBarra(DataReaderHelper.GetString(reader, "ds_root_folder_ftp")),
                                ds_root_folder_ftp_local = DirectoryUtils.DirBarra(DataReaderHelper.GetString(reader, "ds_root_folder_ftp_local")),
                                ds_servidor_banco = DataReaderHelper.GetString(reader, "ds_servidor_banco"),
                                nm_banco = DataReaderHelper.GetString(reader, "nm_banco"),
                                nr_porta_banco = DataReaderHelper.GetInt(reader, "nr_porta_banco"),
                                nm_usuario_banco = DataReaderHelper.GetString(reader, "nm_usuario_banco"),
                                ds_senha_banco = DataReaderHelper.GetString(reader, "ds_senha_banco")
                            };
                        }
                    }
                } finally {
                    // The finally block closes the connection even on the early return from inside
                    // the reader block.
                    conn.Close();
                }
            }
            // Reached only when the table has no row, giving the same defaults as the constructor.
            return new Configuracao();
        }

        /// <summary>
        /// Deletes every row before inserting, so the single row that Load reads afterwards is this
        /// one.
        /// </summary>
        public void Persist() {
            using (System.Data.SQLite.SQLiteConnection conn = Manager.GetServerConnection()) {
                try {
                    using (System.Data.SQLite.SQLiteCommand cmd = Manager.GetSQLiteCommand(conn)) {
                        cmd.CommandText = "delete from configuracao";
                        cmd.ExecuteNonQuery();
                        cmd.CommandText = 
                        " insert into configuracao (" +
                        "   nr_porta_servidor," +
                        "   ds_endereco_ftp_local," +
                        "   ds_endereco_ftp_externo," +
                        "   nr_porta_ftp," +
                        "   nm_usuario_ftp," +
                        "   ds_senha_ftp," +
                        "   ds_root_folder_ftp," +
                        "   ds_root_folder_ftp_local," +
                        "   ds_servidor_banco," +
                        "   nm_banco," +
                        "   nr_porta_banco," +
                        "   nm_usuario_banco," +
                        "   ds_senha_banco" +
                        ") values (" +                    
                        "   :nr_porta_servidor," +
                        "   :ds_endereco_ftp_local," +
                        "   :ds_endereco_ftp_externo," +
                        "   :nr_porta_ftp," +
                        "   :nm_usuario_ftp," +
                        "   :ds_senha_ftp," +
                        "   :ds_root_folder_ftp," +
                        "   :ds_root_folder_ftp_local," +
                        "   :ds_servidor_banco," +
                        "   :nm_banco," +
                        "   :nr_porta_banco," +
                        "   :nm_usuario_banco," +
                        "   :ds_senha_banco" +
                        ")";
                        // Parameter names are the placeholders without their leading colon; each
                        // of the thirteen must match a placeholder in the insert text.
                        cmd.Parameters.Add("nr_porta_servidor", DbType.Int32).Value = nr_porta_servidor;
                        cmd.Parameters.Add("ds_endereco_ftp_local", DbType.String).Value = ds_endereco_ftp_local;
                        cmd.Parameters.Add("ds_endereco_ftp_externo", DbType.String).Value = ds_endereco_ftp_externo;
                        cmd.Parameters.Add("nr_porta_ftp", DbType.Int32).Value = nr_porta_ftp;
                        cmd.Parameters.Add("nm_usuario_ftp", DbType.String).Value = nm_usuario_ftp;
                        cmd.Parameters.Add("ds_senha_ftp", DbType.String).Value = ds_senha_ftp;
                        cmd.Parameters.Add("ds_root_folder_ftp", DbType.String).Value = ds_root_folder_ftp;
                        cmd.Parameters.Add("ds_root_folder_ftp_local", DbType.String).Value = ds_root_folder_ftp_local;
                        cmd.Parameters.Add("ds_servidor_banco", DbType.String).Value = ds_servidor_banco;
                        cmd.Parameters.Add("nm_banco", DbType.String).Value = nm_banco;
                        cmd.Parameters.Add("nr_porta_banco", DbType.Int32).Value = nr_porta_banco;
                        cmd.Parameters.Add("nm_usuario_banco", DbType.String).Value = nm_usuario_banco;
                        cmd.Parameters.Add("ds_senha_banco", DbType.String).Value = ds_senha_banco;
                        cmd.ExecuteNonQuery();
                    }
                } finally {
                    conn.Close();
                }
            }
        }
        

    }
}
