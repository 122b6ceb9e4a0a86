namespace Market.Lib.Persistence.Database.Map
{
    using System;

    /// <summary>
    /// Tabela para representar a tabela auxiliar que resolve um relacionamento N:M (many-to-many) entre 2 tabelas.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class ManyToManyTable : TableAttribute
    {
        /// <summary>
        /// Schema and name are left null. They can be set afterwards through the inherited
        /// properties.
        /// </summary>
        public ManyToManyTable()
            : base()
        {
            // do nothing here
        }

        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="schema">Nome do esquema do banco de dados onde reside a tabela many-to-many.</param>
        /// <param name="name">Nome da tabela na base de dados.</param>
        public ManyToManyTable(string schema, string name)
            : base(schema, name)
        {
            // do nothing here
        }

    }
}
