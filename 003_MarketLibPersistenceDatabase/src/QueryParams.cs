/*
 * A QueryParam list kept in binding order; Add(name, type, value) builds each entry and does not
 * check for duplicate names.
 */
using System.Collections.Generic;
using System.Data;

namespace Market.Lib.Persistence.Database
{
    public class QueryParams : List<QueryParam>
    {
        public void Add(string name, DbType dbType, object value)
        {
            Add(new QueryParam() { Name = name, DbType = dbType, Value = value });
        }
    }
}
