namespace Market.Lib.Persistence.Database.Map
{
    using System;
    
    /// <summary>
    /// Assinaturas de métodos de extensão que suportam operações com o tipo 
    /// <see cref="DataType"/> na biblioteca MarketLibrary.
    /// </summary>
    public static class DataTypeHelper
    {
        /// <summary>
        /// Indica se o tipo <see cref="Market.Lib.Persistence.Database.Map.DataType"/> é tipo texto
        /// (Ex.: VarChar, Char).
        /// </summary>
        /// <param name="type"></param>
        /// <returns>Retorna verdadeiro para tipos texto.</returns>
        public static bool IsTextDataType(this DataType type)
        {
            // DataType is tested as bit flags. Any overlap with Char or VarChar counts, so
            // combined values also qualify.
            return (type & (DataType.Char | DataType.Varchar)) > 0;
        }

        /// <summary>
        /// Indica se o <see cref="Market.Lib.Persistence.Database.Map.DataType"/> requer aspas nas consultas.
        /// </summary>
        /// <param name="type"></param>
        /// <returns>Retorna verdadeiro para tipos que requerem aspas.</returns>
        public static bool RequireQuote(this DataType type)
        {
            // Date, time and character types are the ones written quoted. Numeric types are
            // written without quotes.
            return (type & (DataType.Date
                          | DataType.DateTime
                          | DataType.Time
                          | DataType.Char
                          | DataType.Varchar)) > 0;
        }
    }
}
