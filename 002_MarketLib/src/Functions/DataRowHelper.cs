using System;
using System.Data;

namespace Market.Lib.Functions
{
    public static class DataRowHelper
    {
        /// <summary>
        /// Valor da coluna, com DBNull como null. Com "ignoreMissingColumn" uma coluna que a linha
        /// não tem retorna null; sem ele, gera exceção.
        /// </summary>
        public static object GetValue(this DataRow row, string column, bool ignoreMissingColumn)
        {
            if (ignoreMissingColumn && !row.Table.Columns.Contains(column))
                return null;
            object value = row[column];
            return value == DBNull.Value ? null : value;
        }
    }
}
