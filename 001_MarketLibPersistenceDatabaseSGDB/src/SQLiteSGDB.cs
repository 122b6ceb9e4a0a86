/*
 * Supplies SQLite-specific SQL fragments to the CustomSGDB base: a column type clause built from a
 * FieldTypeDefinition, boolean literals as 0 or 1, and a flag saying schemas are unsupported. A
 * single shared instance is created on first access to Instance and handed to each
 * SQLiteConnection built with a connection string.
 */
using Market.Lib.Persistence.Database.Map;

namespace Market.Lib.Persistence.Database.SGDB.SQLite
{
    public class SQLiteSGDB : CustomSGDB
    {
        private static SQLiteSGDB instance;

        public static SQLiteSGDB Instance
        {
            get
            {
                if (instance == null) {
                    instance = new SQLiteSGDB();
                }
                return instance;
            }
        }

        public override bool SupportSchema
        {
            get
            {
                // SQLite has no separate named schemas, so this reports false.
                return false;
            }
        }

        public override string GetSQLPart_CreateObjectDataType(FieldTypeDefinition dataType)
        {
            // DataType values not listed in the switch leave the type text empty, so the result is
            // either empty or just " not null".
            string result = "";

            switch (dataType.DataType) {
                case DataType.Integer:
                    result += "integer";
                    break;
                case DataType.Char:
                    result += "char(" + dataType.Size + ")";
                    break;
                case DataType.Varchar:
                    result += "varchar(" + dataType.Size + ")";
                    break;
                case DataType.Numeric:
                    // For example, Size 10 and Precision 2 give "numeric(10,2)".
                    result += "numeric(" + dataType.Size + "," + dataType.Precision + ")";
                    break;
                case DataType.Decimal:
                // Decimal and Double both map to the same eight-byte real type.
                case DataType.Double:
                    result += "double precision";
                    break;
            }

            // The flag is appended after the type, so a Varchar of Size 50 with NotNull set yields
            // "varchar(50) not null".
            if (dataType.NotNull) {
                result += " not null";
            }

            return result;
        }

        public override string GetSQLPart_FieldValueBoolean(bool value)
        {
            // SQLite stores booleans as integers, so false becomes the literal 0 and true becomes
            // 1.
            if (value == false) {
                return "0";
            }

            return "1";
        }
    }
}
