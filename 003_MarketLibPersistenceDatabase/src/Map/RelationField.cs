namespace Market.Lib.Persistence.Database.Map
{
    using System;

    /// <summary>
    /// Tipo do atributo que define as propriedades dos atributos que define relacionamentos entre tabelas
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public abstract class RelationField : Attribute
    {
        /// <summary>
        /// Define o nome da coluna da lado esquerdo (lado 1 em uma relação 1:N ou 1:1)
        /// em um relacionamento entre tabelas.
        /// </summary>
		public string LeftName { get; set; }
        /// <summary>
        /// Define o nome da coluna da lado direito (lado 1 em uma relação 1:N ou 1:1)
        /// em um relacionamento entre tabelas.
        /// </summary>
		public string RightName { get; set; }

		/// <summary>
		/// Leaves both names null so they can be given as named arguments.
		/// </summary>
		public RelationField() { }

		/// <summary>
		/// leftName belongs to the left side of the relation and rightName to the right side.
		/// </summary>
		public RelationField(string leftName, string rightName)
		{
			LeftName = leftName;
			RightName = rightName;
		}
    }


	/// <summary>
	/// Marks the one-to-many direction. It adds nothing beyond the left/right column pair.
	/// </summary>
	public class OneToManyField : RelationField
	{
		public OneToManyField()
			: base()
        {
            // do nothing here
        }

		public OneToManyField(string leftName, string rightName)
			: base(leftName, rightName)
        {
            // do nothing here
        }
	}


	/// <summary>
	/// Marks the many-to-one direction. It adds nothing beyond the left/right column pair.
	/// </summary>
	public class ManyToOneField : RelationField
	{
		public ManyToOneField()
			: base()
        {
            // do nothing here
        }

		public ManyToOneField(string leftName, string rightName)
			: base(leftName, rightName)
        {
            // do nothing here
        }
	}
}
