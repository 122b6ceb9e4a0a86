using System.Data;

namespace Market.Lib.Persistence.Database
{
    /// <summary>
    /// Parâmetro de uma Query: nome sem o ':' do SQL, tipo e valor.
    /// </summary>
    public class QueryParam
    {
        public string Name { get; set; }
        public DbType DbType { get; set; }
        public object Value { get; set; }
    }
}
