using System;
using System.Data;

namespace Market.Lib.Functions
{
    /// <summary>
    /// Leitura tipada de colunas pelo nome. Valores null (DBNull) retornam o default do tipo.
    /// Com "ignoreMissingColumn" uma coluna que o resultado não tem também retorna o default.
    /// </summary>
    public static class DataReaderHelper
    {
        private static object Read(IDataReader reader, string column, bool ignoreMissingColumn)
        {
            if (ignoreMissingColumn && !HasColumn(reader, column))
                return null;
            object value = reader[column];
            return value == DBNull.Value ? null : value;
        }

        private static bool HasColumn(IDataReader reader, string column)
        {
            for (int i = 0; i < reader.FieldCount; i++)
                if (string.Equals(reader.GetName(i), column, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        public static int GetInt(IDataReader reader, string column, bool ignoreMissingColumn = false)
        {
            object value = Read(reader, column, ignoreMissingColumn);
            return value == null ? 0 : Convert.ToInt32(value);
        }

        /// <summary>
        /// Aceita booleano (PostgreSQL), número (0/1) e texto ('S'/'N', '1', 'true') do SQLite
        /// </summary>
        public static bool GetBoolean(IDataReader reader, string column, bool ignoreMissingColumn = false)
        {
            object value = Read(reader, column, ignoreMissingColumn);
            if (value == null)
                return false;
            if (value is bool)
                return (bool)value;
            if (value is string)
            {
                string s = ((string)value).Trim().ToUpperInvariant();
                return s == "S" || s == "1" || s == "TRUE" || s == "T";
            }
            return Convert.ToDouble(value) != 0;
        }

        /// <summary>
        /// Texto da coluna; null retorna ""
        /// </summary>
        public static string GetString(IDataReader reader, string column)
        {
            object value = Read(reader, column, false);
            return value == null ? "" : value.ToString();
        }

        public static float GetFloat(IDataReader reader, string column)
        {
            object value = Read(reader, column, false);
            return value == null ? 0 : Convert.ToSingle(value);
        }

        public static decimal GetDecimal(IDataReader reader, string column)
        {
            object value = Read(reader, column, false);
            return value == null ? 0 : Convert.ToDecimal(value);
        }

        /// <summary>
        /// Valor bruto da coluna (DBNull quando null)
        /// </summary>
        public static object GetValue(IDataReader reader, string column)
        {
            return reader[column];
        }

        public static bool IsDBNull(IDataReader reader, string column)
        {
            return reader.IsDBNull(reader.GetOrdinal(column));
        }
    }
}
