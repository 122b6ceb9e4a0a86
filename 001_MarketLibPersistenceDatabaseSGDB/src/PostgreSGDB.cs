/*
 * Turns the library's abstract column definitions into PostgreSQL type text and reports that
 * schemas are supported. One shared instance is created on the first read of Instance and is then
 * handed to each PostgreConnection.
 */
using Market.Lib.Persistence.Database.Map;

namespace Market.Lib.Persistence.Database.SGDB.Postgre
{
    /// <summary>
    /// Dialeto PostgreSQL: nomes qualificados pelo esquema e os tipos de coluna do PostgreSQL.
    /// </summary>
    public class PostgreSGDB : CustomSGDB
    {
        private static PostgreSGDB instance;

        public static PostgreSGDB Instance
        {
            get
            {
                if (instance == null) {
                    instance = new PostgreSGDB();
                }
                return instance;
            }
        }

        public override bool SupportSchema
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Builds the type text first, then appends the null constraint. For example, Varchar with
        /// Size 40 and NotNull gives "varchar(40) not null", and Numeric with Size 10 and Precision
        /// 2 gives "numeric(10,2)".
        /// </summary>
        public override string GetSQLPart_CreateObjectDataType(FieldTypeDefinition dataType)
        {
            string result = "";

            // A DataType with no case here leaves the type text empty, so the result is "" or just
            // " not null".
            switch (dataType.DataType) {
                case DataType.Char:
                    result += "char(" + dataType.Size + ")";
                    break;
                case DataType.Varchar:
                    result += "varchar(" + dataType.Size + ")";
                    break;
                case DataType.Integer:
                    result += "integer";
                    break;
                case DataType.SmallInt:
                    result += "smallint";
                    break;
                case DataType.BigInt:
                    result += "bigint";
                    break;
                case DataType.Numeric:
                    result += "numeric(" + dataType.Size + "," + dataType.Precision + ")";
                    break;
                case DataType.Decimal:
                    // The Decimal domains give only a display size, so the column keeps every decimal.
                    result += "numeric";
                    break;
                case DataType.Double:
                    // Maps to PostgreSQL's 8-byte floating-point type.
                    result += "double precision";
                    break;
                case DataType.Date:
                    result += "date";
                    break;
                case DataType.Time:
                    result += "time";
                    break;
                case DataType.DateTime:
                    // Plain timestamp in PostgreSQL is the type without time zone.
                    result += "timestamp";
                    break;
                case DataType.Boolean:
                    result += "boolean";
                    break;
            }

            if (dataType.NotNull) {
                result += " not null";
            }

            return result;
        }
    }
}
