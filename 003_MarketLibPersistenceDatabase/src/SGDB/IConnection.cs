/*
 * Contract for one database connection. It exposes the underlying DbConnection, runs SQL as a
 * non-query, a reader or a table, and handles transactions, connect state, command cancellation
 * and schema and table listing. It links to an ISGDB and carries default values and persist
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Market.Lib.Persistence.Database.Engine;

namespace Market.Lib.Persistence.Database.SGDB
{
    public interface IConnection : IDisposable
    {
        DbConnection Connection { get; }
        bool Connected { get; set; }
        ISGDB SGDB { get; set; }
        int TransactionCount { get; set; }
        DefaultValues DefaultValues { get; set; }
        PersistParams PersistParams { get; set; }

        int ExecuteNonQuery(String sql);
        IDataReader ExecuteReader(String sql);
        DataTable ExecuteDataTable(String sql);
        
        //Command Cancel
        int GetCommandID();
        /// <summary>
        /// Takes a command id of the kind that GetCommandID returns.
        /// </summary>
        void CancelCommand(int commandId);
        String GetCancelCommandErrorMessage();

        //Transaction   
        IDbTransaction BeginTransation();
        void Commit(IDbTransaction transaction);
        void Rollback(IDbTransaction transaction);

        //Connection
        void CheckConnection();
        void Connect();
        void Disconnect();

        //Other
        List<String> GetSchemas();
        List<String> GetTables(String schema = "");
    }
}
