using System;

namespace Market.Lib.Persistence.Database.Map
{
    /// <summary>
    /// Atributo necessário para marcar uma classe como sendo um tipo a ser usado
    ///  pelas propriedades(FieldAttribute) de uma classe de persistência
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class Domain : FieldTypeDefinition
    {
        /// <summary>
        /// Utilizado apenas em SGDBs que permitem a criação de schemas(PostgreSQL, Oracle, etc.
        /// Caso o SGDB não o suporte, este campo será ignorado.
        /// </summary>
        public string Schema { get; set; }
    }
}
