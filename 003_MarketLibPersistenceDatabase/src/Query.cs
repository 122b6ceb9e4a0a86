/*
 * Holds SQL text and a QueryParams list, and Open runs it as a data reader. Open takes its command
 * from CustomConnection.CreateCommand, which connects if needed and attaches the connection's open
 * transaction. It then adds one DbParameter per QueryParam in list order and executes. The object
 * returned by GetConn must be a CustomConnection, or the cast throws InvalidCastException.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Market.Lib.Persistence.Database.SGDB;

namespace Market.Lib.Persistence.Database
{
    /// <summary>
    /// SQL com parâmetros (:nome) executado na conexão, dentro da transação aberta nela.
    /// </summary>
    public class Query
    {
        private IConnection connection;

        public string SQL { get; set; }

        public QueryParams Params { get; private set; }

        public Query(IConnection connection, string sql)
        {
            this.connection = connection;
            SQL = sql;
            Params = new QueryParams();
        }

        /// <summary>
        /// Cada valor vai convertido para o tipo do seu DbType (um float como Double, por exemplo).
        /// </summary>
        public IDataReader Open()
        {
            DbCommand command = ((CustomConnection)connection.GetConn()).CreateCommand(SQL);
            foreach (QueryParam param in Params)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = param.Name;
                parameter.DbType = param.DbType;
                Type type = GetValueType(param.DbType);
                // A null value becomes DBNull.Value, and a DbType that GetValueType does not map
                // passes the value unchanged. Otherwise Convert.ChangeType converts it with
                // InvariantCulture, so the string "2.5" bound as DbType.Double becomes 2.5
                // whatever the machine's locale. A value that cannot be converted throws before
                // the command runs.
                parameter.Value = param.Value == null ? DBNull.Value : type == null ? param.Value : Convert.ChangeType(param.Value, type, CultureInfo.InvariantCulture);
                command.Parameters.Add(parameter);
            }
            // The reader is returned open; the caller owns it and must dispose it.
            return command.ExecuteReader();
        }

        /// <summary>
        /// Only Int32, Double, Date and String map to a CLR type; every other DbType returns null.
        /// </summary>
        private static Type GetValueType(DbType dbType)
        {
            switch (dbType)
            {
                case DbType.Int32:
                    return typeof(int);
                case DbType.Double:
                    return typeof(double);
                case DbType.Date:
                    return typeof(DateTime);
                case DbType.String:
                    return typeof(string);
                default:
                    return null;
            }
        }
    }
}
