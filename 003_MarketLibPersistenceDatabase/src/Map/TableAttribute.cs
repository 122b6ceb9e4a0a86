namespace Market.Lib.Persistence.Database.Map
{
	using System;

	/// <summary>
	/// Tipo do atributo que define uma tabela
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = true, AllowMultiple = false)]
	public class TableAttribute : Attribute
	{
		/// <summary>
		/// Define o nome da tabela
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Define o esquema onde a tabela está.
		/// </summary>
		public string Schema { get; set; }

		/// <summary>
		/// Define uma descrição para a tabela a qual esta marcada.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Define se uma tabela é só para consulta.
		/// </summary>
		public bool ReadOnly { get; set; }

		#region Constructors

		/// <summary>
		/// Name and Schema stay null until they are set as named arguments.
		/// </summary>
		public TableAttribute()
			: base()
		{
			// do nothing here
		}

		/// <summary>
		/// Gives no schema, so the schema stays null.
		/// </summary>
		public TableAttribute(string name)
			: this(null, name)
		{
			// do nothing here
		}

		/// <summary>
		/// description and readOnly are optional and default to null and false.
		/// </summary>
		public TableAttribute(string schema, string name, string description = null, bool readOnly = false)
			: base()
		{
			this.Name = name;
			this.Schema = schema;
			this.Description = description;
			this.ReadOnly = readOnly;
		}

		#endregion Constructors
	}
}
