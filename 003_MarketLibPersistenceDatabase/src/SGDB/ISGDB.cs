/*
 * Dialect contract that turns mapped objects, table attributes and field/value dictionaries into
 * SQL text. It covers insert, update, delete, where and select statements, name and value
 * fragments, and schema, domain and table creation scripts. It is paired with an IConnection
 * through Connection, and SupportSchema tells whether schemas apply.
 */
using System;
using System.Collections.Generic;
using Market.Lib.Persistence.Database.Map;

namespace Market.Lib.Persistence.Database.SGDB
{
    public interface ISGDB
    {
        IConnection Connection { get; set; }

        //Read-Only
        bool SupportSchema { get; }

        //DML's
        string GetDML_Insert(Object obj, out bool hasReturningClause);
        String GetDML_Insert(TableAttribute table, Dictionary<Field, Object> values, IEnumerable<Field> returningFields);
        /// <summary>
        /// The two-object form takes the new and the old state of the object.
        /// </summary>
        String GetDML_Update(Object newObj, Object oldObj);
        String GetDML_Update(Object obj);
        /// <summary>
        /// Dictionary forms map each Field to its value; where holds the filter fields, and
        /// ignoreEmptyWhere defaults to false.
        /// </summary>
        String GetDML_Update(TableAttribute table, Dictionary<Field, Object> values, Dictionary<Field, Object> where, bool ignoreEmptyWhere = false);
        String GetDML_Delete(Object obj, bool onlyPK = true, bool ignoreEmptyWhere = false);
        String GetDML_Delete(TableAttribute table, Dictionary<Field, Object> where, bool onlyPK = true, bool ignoreEmptyWhere = false);
        String GetDML_Where(Object obj, bool filterOnlyPK = true, string alias = "");
        String GetDML_Where(Dictionary<Field, Object> values, bool filterOnlyPK = true, string alias = "");
        String GetSelect(Type type, SelectParams pars = null);
        String GetSelect(Object obj, SelectParams pars = null);

        //Standard way to get SQL Parts
        String GetSQLPart_DomainName(Domain domain);
        String GetSQLPart_DomainName(Type mappedDomain);
        String GetSQLPart_TableName(TableAttribute table);
        String GetSQLPart_TableName(Type mappedTable);
        String GetSQLPart_TableName(Object mappedTable);
        String GetSQLPart_FieldName(Field field);
        String GetSQLPart_FieldValue(Field field, Object value);
        String GetSQLPart_CreateObjectDataType(FieldTypeDefinition dataType);

        //Database Creation
        String GetSQL_CreateSchema(String schemaName);
        String GetSQL_CreateSchema(Type databaseObject);
        String GetSQL_CreateDomain(Domain domain);
        String GetSQL_CreateTable(Type databaseTable);
    }
}
