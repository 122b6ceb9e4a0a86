namespace Market.Lib.Persistence.Database.Map
{
    using System;
    using System.Linq;

    /// <summary>
    /// Marca uma classe, interface ou uma propriedade/campo como 'Lookup'
    /// Isso qualifica tais objetos para participarem do sistema de 
    /// Lookup das Table&#39;s de um banco de dados
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Interface, Inherited = true, AllowMultiple = false)]
    public class LookupAttribute : Attribute
    {
        /// <summary>
        /// Marker attribute with no data. Only its presence is meaningful.
        /// </summary>
        public LookupAttribute()
            : base()
        {
        }
    }

    /// <summary>
    /// Suprime a persistencia de um campo definido na sua Tabela
    /// annotada com a annotation {@code Table}
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public class SuppressLookupAttribute : Attribute
    {
        /// <summary>
        /// Marker attribute with no data. Its presence alone marks the member.
        /// </summary>
        public SuppressLookupAttribute()
            : base()
        {
        }
    }

}
