/*
 * Wraps one lazily opened NpgsqlConnection for the CustomConnection base and pairs it with the
 * PostgreSGDB dialect. Connect opens a new connection only when none exists or the current one is
 * closed. Reading Connection calls Connect, so GetSchemas and GetTables open the link on demand.
 * Disconnect drops the instance, and the next Connect builds a fresh one from the current
 * ConnectionString, which is when SetApplicationName takes effect.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Market.Lib.Persistence.Database.SGDB.Postgre
{
    public class PostgreConnection : CustomConnection
    {
        private NpgsqlConnection connection;

        /// <summary>
        /// Aberta ao ser lida: quem usa a NpgsqlConnection diretamente não chama Connect antes.
        /// </summary>
        public override DbConnection Connection
        {
            get
            {
                Connect();
                return connection;
            }
        }

        /// <summary>
        /// Sem ler Connection, que conectaria.
        /// </summary>
        public override bool Connected
        {
            get { return connection != null && connection.State != ConnectionState.Closed; }
        }

        public PostgreConnection(string connectionString)
            : base(connectionString, PostgreSGDB.Instance)
        {
        }

        /// <summary>
        /// Nome da aplicação visto pelo servidor (pg_stat_activity), a partir da próxima conexão.
        /// </summary>
        public void SetApplicationName(string name)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder(ConnectionString);
            builder.ApplicationName = name;
            ConnectionString = builder.ConnectionString;
        }

        public override void Connect()
        {
            if (connection == null || connection.State == ConnectionState.Closed)
            {
                // A closed connection is replaced rather than reopened, so any ConnectionString
                // change made in the meantime is picked up.
                connection = new NpgsqlConnection(ConnectionString);
                connection.Open();
            }
        }

        public override void Disconnect()
        {
            if (connection != null)
            {
                connection.Close();
                connection = null;
            }
        }

        public override List<string> GetSchemas()
        {
            // Passing null as the schema makes GetNames add no parameter, since this query has
            // none.
            return GetNames("select schema_name::text from information_schema.schemata order by 1", null);
        }

        /// <summary>
        /// Sem esquema, as tabelas do esquema atual (search_path).
        /// </summary>
        public override List<string> GetTables(string schema = "")
        {
            // A null schema becomes "", which nullif turns into SQL null, so coalesce falls back
            // to current_schema(). For example, GetTables() lists the tables of the first schema
            // on the search path.
            return GetNames("select table_name::text from information_schema.tables where table_schema = coalesce(nullif(@schema, ''), current_schema()) order by 1", schema ?? "");
        }

        private List<string> GetNames(string sql, string schema)
        {
            List<string> names = new List<string>();
            using (NpgsqlCommand command = new NpgsqlCommand(sql, (NpgsqlConnection)Connection))
            {
                if (schema != null)
                {
                    // Bound under the name schema to match @schema in the SQL text.
                    command.Parameters.AddWithValue("schema", schema);
                }
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        names.Add(reader.GetString(0));
                    }
                }
            }
            return names;
        }
    }
}
