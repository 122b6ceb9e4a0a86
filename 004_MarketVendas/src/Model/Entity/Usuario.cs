/*
 * Manages seller logins kept in the local SQLite table usuario, each with a password, a seller
 * code and two permission flags. The public Load lists all users by name and Find looks one up
 * without regard to case; both go through the private Load, which maps rows into objects. Persist
 * deletes any row with the same name and inserts this one again unless Excluir is set, so one call
 * covers creating, updating and removing. Novo and Excluir are never stored.
 */
using Market.Lib.Functions;
using Market.Vendas.Control;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Market.Vendas.Model.Entity {
    public class Usuario {
        #region Propriedades
        public string nm_usuario { get; set; }
        public string ds_senha { get; set; }
        public int cd_vendedor { get; set; }
        public bool is_todos_clientes { get; set; }
        public bool is_habilita_pauta_supervisor { get; set; }
        /// <summary>
        /// Only affects ToString; it is never written to the table.
        /// </summary>
        public bool Novo { get; set; }
        /// <summary>
        /// When true, Persist only deletes the matching row and inserts nothing.
        /// </summary>
        public bool Excluir { get; set; }
        #endregion

        public Usuario() {
            nm_usuario = "";
            ds_senha = "";
            cd_vendedor = 0;
            is_todos_clientes = false;
            is_habilita_pauta_supervisor = false;
            Novo = false;
            Excluir = false;
        }

        public override string ToString() {
            // A user "ana" marked both new and deleted shows as "ana(Novo) (Excluído)"; there is
            // no space before the first tag.
            return nm_usuario + (Novo ? "(Novo)" : "") + (Excluir ? " (Excluído)" : "");
        }
        /// <summary>
        /// The nm_usuario parameter is bound only when it is not null, so the SQL may use
        /// :nm_usuario only when a value is passed.
        /// </summary>
        private static List<Usuario> Load(string sql, string nm_usuario = null) {
            using (System.Data.SQLite.SQLiteConnection conn = Manager.GetServerConnection()) {
                try {
                    List<Usuario> l = new List<Usuario>();
                    using (System.Data.SQLite.SQLiteCommand cmd = Manager.GetSQLiteCommand(conn, sql)) {
                        if (nm_usuario != null) {
                            cmd.Parameters.Add("nm_usuario", DbType.String).Value = nm_usuario;
                        }
                        using (System.Data.SQLite.SQLiteDataReader reader = cmd.ExecuteReader())
                        while (reader.Read()) {
                            Usuario o = new Usuario();
                            o.nm_usuario = DataReaderHelper.GetString(reader, "nm_usuario");
                            o.ds_senha = DataReaderHelper.GetString(reader, "ds_senha");
                            o.cd_vendedor = DataReaderHelper.GetInt(reader, "cd_vendedor");
                            o.is_todos_clientes = DataReaderHelper.GetBoolean(reader, "is_todos_clientes");
                            // Any exception while reading this column leaves the flag false, so
                            // the row still loads when that value cannot be read.
                            try {
                                o.is_habilita_pauta_supervisor = DataReaderHelper.GetBoolean(reader, "is_habilita_pauta_supervisor");
                            } catch (Exception) {
                                o.is_habilita_pauta_supervisor = false;
                            }
                            l.Add(o);
                        }
                        return l;
                    }
                } finally {
                    conn.Close();
                }
            }
        }
        public static List<Usuario> Load() {
            return Load("select * from usuario order by nm_usuario");
        }

        public static Usuario Find(string nm_usuario) {
            // A null name becomes an empty string so the parameter is still bound; when several
            // rows differ only by case, the first one returned wins.
            List<Usuario> l = Load("select * from usuario where upper(nm_usuario) = upper(:nm_usuario)", nm_usuario ?? "");
            return ListHelper.IsEmpty(l) ? null : l[0];
        }

        #region Métodos de Persitência
        public void Persist() {
            using (System.Data.SQLite.SQLiteConnection conn = Manager.GetServerConnection()) {
                try {
                    using (System.Data.SQLite.SQLiteCommand cmd = Manager.GetSQLiteCommand(conn)) {
                        // The delete matches without regard to case, so persisting "Ana" also
                        // removes a stored "ANA".
                        cmd.CommandText = "delete from usuario where upper(nm_usuario) = upper(:nm_usuario_excluir)";
                        cmd.Parameters.Add("nm_usuario_excluir", DbType.String).Value = this.nm_usuario;
                        cmd.ExecuteNonQuery();
                        // Clears the delete's parameter so the insert command carries only its own
                        // five.
                        cmd.Parameters.Clear();
                        if (!Excluir) {
                            cmd.CommandText =
                                " insert into usuario (" +
                                "   nm_usuario," +
                                "   ds_senha," +
                                "   cd_vendedor," +
                                "   is_todos_clientes, " +
                                "   is_habilita_pauta_supervisor " +
                                ") values (" +
                                "   :nm_usuario," +
                                "   :ds_senha," +
                                "   :cd_vendedor," +
                                "   :is_todos_clientes, " +
                                "   :is_habilita_pauta_supervisor " +
                                ")";

                            cmd.Parameters.Add("nm_usuario", DbType.String).Value = nm_usuario;
                            cmd.Parameters.Add("ds_senha", DbType.String).Value = ds_senha;
                            cmd.Parameters.Add("cd_vendedor", DbType.Int32).Value = cd_vendedor;
                            cmd.Parameters.Add("is_todos_clientes", DbType.Boolean).Value = is_todos_clientes;
                            cmd.Parameters.Add("is_habilita_pauta_supervisor", DbType.Boolean).Value = is_habilita_pauta_supervisor;
                            cmd.ExecuteNonQuery();
                        }
                    }
                } finally {
                    conn.Close();
                }
            }
        }
        #endregion
    }
}
