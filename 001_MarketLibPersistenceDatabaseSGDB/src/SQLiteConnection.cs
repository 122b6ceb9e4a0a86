/*
 * Wraps a System.Data.SQLite connection for the CustomConnection base: Connect opens a new driver
 * connection from ConnectionString, and Disconnect closes and discards it. Connection is null
 * before Connect and after Disconnect, and the schema and table listings return null.
 */
using System.Data.Common;
using System.Data.SQLite;
using System.Collections.Generic;
using SQLiteConnection_ = System.Data.SQLite.SQLiteConnection;

namespace Market.Lib.Persistence.Database.SGDB.SQLite
{
    public class SQLiteConnection : CustomConnection
    {
        private SQLiteConnection_ connection;

        public override DbConnection Connection
        {
            get
            {
                return connection;
            }
        }

        public SQLiteConnection()
        {
        }

        public SQLiteConnection(string connectionString)
            : base(connectionString, SQLiteSGDB.Instance)
        {
        }

        public override void Connect()
        {
            // A connection that is not closed is kept, so a second Connect call reuses the first
            // connection instead of opening another.
            if (connection == null || connection.State == System.Data.ConnectionState.Closed) {
                connection = new SQLiteConnection_();
                connection.ConnectionString = ConnectionString;

                connection.Open();
            }
        }

        public override void Disconnect()
        {
            if (connection != null) {
                if (connection.State != System.Data.ConnectionState.Closed) {
                    connection.Close();
                }
                // Clearing the field makes Connection return null and forces the next Connect to
                // build a new object.
                connection = null;
            }
        }

        public override List<string> GetSchemas()
        {
            return null;
        }

        public override List<string> GetTables(string schema = "")
        {
            return null;
        }
    }
}
