using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Market.Lib.Persistence.Database.Engine;

namespace Market.Lib.Persistence.Database.SGDB
{
    /// <summary>
    /// Base das conexões: comandos, transações e cancelamento sobre a DbConnection da subclasse.
    /// Conecta sob demanda, então quem executa não precisa chamar Connect antes.
    /// </summary>
    public abstract class CustomConnection : IConnection
    {
        private ISGDB sgdb;
        private DbTransaction transaction;
        private DbCommand command;
        private int commandId;

        public string ConnectionString { get; set; }

        public abstract DbConnection Connection { get; }

        public virtual bool Connected
        {
            get { return Connection != null && Connection.State != ConnectionState.Closed; }
            set
            {
                if (value) Connect();
                else Disconnect();
            }
        }

        public ISGDB SGDB
        {
            get
            {
                // O dialeto é compartilhado (Instance): passa a gerar o SQL para esta conexão.
                if (sgdb != null)
                {
                    sgdb.Connection = this;
                }
                return sgdb;
            }
            set { sgdb = value; }
        }

        /// <summary>
        /// Níveis de BeginTransation ainda abertos; todos compartilham a transação mais externa.
        /// </summary>
        public int TransactionCount { get; set; }
        public DefaultValues DefaultValues { get; set; }
        public PersistParams PersistParams { get; set; }

        protected CustomConnection()
        {
        }

        protected CustomConnection(string connectionString, ISGDB sgdb)
        {
            ConnectionString = connectionString;
            SGDB = sgdb;
        }

        public abstract void Connect();
        public abstract void Disconnect();
        public abstract List<string> GetSchemas();
        public abstract List<string> GetTables(string schema = "");

        public void CheckConnection()
        {
            if (!Connected)
            {
                Connect();
            }
        }

        /// <summary>
        /// Comando na conexão (conectando se preciso) e na transação aberta, se houver.
        /// </summary>
        internal DbCommand CreateCommand(string sql)
        {
            CheckConnection();
            DbCommand cmd = Connection.CreateCommand();
            cmd.CommandText = sql;
            cmd.Transaction = transaction;
            lock (this)
            {
                command = cmd;
                commandId++;
            }
            return cmd;
        }

        public int ExecuteNonQuery(string sql)
        {
            using (DbCommand cmd = CreateCommand(sql))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        public IDataReader ExecuteReader(string sql)
        {
            return CreateCommand(sql).ExecuteReader();
        }

        public DataTable ExecuteDataTable(string sql)
        {
            DataTable table = new DataTable();
            using (IDataReader reader = ExecuteReader(sql))
            {
                table.Load(reader);
            }
            return table;
        }

        /// <summary>
        /// Id do último comando iniciado nesta conexão.
        /// </summary>
        public int GetCommandID()
        {
            return commandId;
        }

        public void CancelCommand(int commandId)
        {
            lock (this)
            {
                if (command != null && commandId == this.commandId)
                {
                    command.Cancel();
                }
            }
        }

        public string GetCancelCommandErrorMessage()
        {
            return "Comando cancelado pelo usuário.";
        }

        public IDbTransaction BeginTransation()
        {
            if (transaction == null || transaction.Connection == null)
            {
                CheckConnection();
                transaction = Connection.BeginTransaction();
                TransactionCount = 0;
            }
            TransactionCount++;
            return transaction;
        }

        /// <summary>
        /// Só o Commit do nível mais externo grava.
        /// </summary>
        public void Commit(IDbTransaction transaction)
        {
            if (--TransactionCount > 0)
            {
                return;
            }
            TransactionCount = 0;
            this.transaction = null;
            transaction.Commit();
        }

        /// <summary>
        /// Desfaz a transação inteira, em qualquer nível. Uma transação já encerrada (um Commit que
        /// falhou) não tem mais conexão e não é desfeita de novo.
        /// </summary>
        public void Rollback(IDbTransaction transaction)
        {
            TransactionCount = 0;
            this.transaction = null;
            if (transaction.Connection != null)
                transaction.Rollback();
        }

        public void Dispose()
        {
            Disconnect();
        }
    }
}
