namespace Market.Lib.Persistence.Database.Map
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Reflection;
    using Attribute = System.Attribute;

    using Market.Lib.Functions;
    using Market.Lib.Persistence.Database.Engine;

    /// <summary>
    /// Tipo do atributo que define as propriedades de uma coluna de uma tabela
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class FieldTypeDefinition : Attribute
    {
        /// <summary>
        /// Define o nome da coluna
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Define o tipo da coluna
        /// </summary>
        public DataType DataType { get; set; }

        /// <summary>
        /// Define o tamanho da coluna
        /// Para DataType = Char, VarChar, Decimal, Text
        /// </summary>
        public int Size { get; set; }

        /// <summary>
        /// Define a precisão da coluna
        /// Para DataType = Decimal, Text
        /// </summary>
        public int Precision { get; set; }
        /// <summary>
        /// Coluna requer um valor se ela tiver essa flag como true
        /// </summary>
        public virtual bool NotNull { get; set; }

        /// <summary>
        /// Protected, so only a concrete subclass such as Field can be used as the attribute.
        /// </summary>
        protected FieldTypeDefinition()
        {
        }
    }

    /// <summary>
    /// Representa uma coluna de uma tabela do SGBD usado na persistência no BD
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class Field : FieldTypeDefinition, IBaseFieldAttribute
    {

        /// <summary>
        /// Define se a coluna faz parte da chave primaria
        /// </summary>
        public bool IsPK { get; set; }

        /// <summary>
        /// Esse campo sera gerado automaticamente no banco de dados
        /// Pode ser usado no campo numerico que e chave primaria
        /// </summary>
        public bool AutoIncrement { get; set; }

        /// <summary>
        /// Indica se a coluna deve ser obrigatoria ao gerar a mensagem caso ela
        /// possua um valor null.
        /// Importante: Quando NotNull = true, Required relalmente é true
        /// Logo, se você atribuir verdadeiro a Required o NotNull = true
        /// </summary>
        public bool Required { get; set; }
        
        /// <summary>
        /// Permite definir qual é o text que ira aparecer na interface da aplicação
        /// Esse atributo está sendo usado pela classe 'MessageManager'
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Se o tipo da propriedade anotada for um 'IMappedClass' então o campo 'ReferenceField'
        /// pode ser preenchido com SOMENTE o nome da COLUNA DA TABELA que faz referencia a coluna da propriedade anotada.
        /// </summary>
        public string ReferenceField { get; set; }
        
        /// <summary>
        /// Diz se a propriedade anotada obedecera a uma regra de formato de caixa alta
        /// </summary>
        public FieldCharCase CharCase { get; set; }

        /// <summary>
        /// Define diferentes tratamentos para o campo
        /// </summary>
        public FieldFlags Flags { get; set; }

        /// <summary>
        /// Indica se a propriedade decorada deve aceitar somente valores numéricos na digitação
        /// de suas propriedades View. Nesse caso somente na view do tipo Long.
        /// </summary>
        public bool SomenteNumeros { get; set; }

        /// <summary>
        /// Usa o NotNull de 'FieldTypeDefinition' se não for chave primaria
        /// se for retorna verdadeiro
        /// </summary>
        public override bool NotNull
        {
            get
            {
                // A primary-key column is always reported as NotNull, whatever was assigned to it.
                if (IsPK || base.NotNull) return true;
                else return false;
            }
            set
            {
                // Stores the assigned value in the base class. The getter still returns true for a
                // PK even when false is assigned.
                base.NotNull = value;
            }
        }

        /// <summary>
        /// Caso essa propriedade seja anotada, os atributos do tipo DataType, Size, Precision
        /// serão obtidos do DOMÍNIO atribuído a essa propriedade.
        /// DataType, Size e Precision da anotação Field não devem ser usados quando
        /// guardando o tamanho e tipo da coluna a ser persistida no banco de dados.
        /// Eles são usados no processo de criação do arquivo XML especificador dos módulos do sistema.
        /// Nesse arquivo eles tem a função de permitir que o designer possa saber os atributos dos campos de tela.
        /// </summary>
        private Type domain;
        public Type Domain
        {
            get { return domain; }
            set
            {
                // Assigning a domain that resolves overwrites DataType, Size and Precision with
                // the domain's values.
                domain = value;

                // A null domain, or a type that GetDomain cannot resolve, leaves the explicit
                // DataType, Size and Precision unchanged.
                if (domain != null)
                {
                    Domain d = DatabaseUtils.GetDomain(domain);
                    if (d != null)
                    {
                        this.DataType = d.DataType;
                        this.Size = d.Size;
                        this.Precision = d.Precision;
                    }
                }
            }
        }
        
        /// <summary>
        /// Propriedade utulizada internamente, não deve ser usada pelo desenvolvedor
        /// </summary>
        public string PropertyName { get; set; }
        
        /// <summary>
        /// Propriedade utulizada internamente, não deve ser usada pelo desenvolvedor
        /// </summary>
        public Type PropertyType { get; set; }

        /// <summary>
        /// Propriedade utulizada internamente, não deve ser usada pelo desenvolvedor
        /// Armazena as informações a respeito da propriedade anotada
        /// </summary>
        public MemberInfo PropertyInfo { get; set; }

        /// <summary>
        /// Linked FieldView for this column. The constructor starts it as null.
        /// </summary>
        public FieldView View { get; set; }

        /// <summary>
        /// The defaults assigned here apply before any named arguments from the annotation are set.
        /// </summary>
        public Field()
        {
            this.PropertyName = null;
            this.IsPK = false;
            this.AutoIncrement = false;
            this.Description = string.Empty;
            // Goes through the setter, but a null value never touches DataType, Size or Precision.
            this.Domain = null;
            this.ReferenceField = null;
            this.Flags = FieldFlags.None;
            this.View = null;
            this.CharCase = FieldCharCase.Normal;
        }
        

        /// <summary>
        /// Writes the value onto referenceObj through the stored PropertyInfo. PropertyInfo must be
        /// assigned first.
        /// </summary>
        public void SetValue(System.Object value, System.Object referenceObj)
        {
            DatabaseUtils.SetValue(referenceObj, this.PropertyInfo, value);
        }
    }

    
    /// <summary>
    /// Atributo de propriedade que diz como a propriedade aparecera na tela
    /// ele também pode ser interceptado no serviço de DataDictionary atraves
    /// de um método estático anotado com PersistTrigger
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class FieldView : Attribute, IBaseFieldAttribute
    {
        #region Properties

        /// <summary>
        /// PropertyName, PropertyType and PropertyInfo are filled in internally, as on Field.
        /// </summary>
        public string PropertyName { get; set; }
        public Type PropertyType { get; set; }
        public MemberInfo PropertyInfo { get; set; }

        /// <summary>
        /// Relação com a propriedade/coluna @Field
        /// quando o DataBinding da propriedade é feito diretamente na
        /// Tela.Tabela
        /// </summary>
        public Field Field { get; set; }

        /// <summary>
        /// Indica se a propriedade será ReadOnly na interface gráfica.
        /// </summary>
        public bool ReadOnly { get; set; }

        /// <summary>
        /// Diz se o texto a ser exibido deve obedecer a um formato específico
        /// </summary>
        private string displayFormat = string.Empty;
        public string DisplayFormat
        {
            get { return this.displayFormat; }
            set { this.displayFormat = value; }
        }


        const string DISPLAY_VALOR_FORMAT_DEFAULT = "###,##0.00";
        const string DISPLAY_QTD_FORMAT_DEFAULT = "###,##0.000";

        /// <summary>
        /// Only Decimal and Double produce a format. All other types return an empty string.
        /// </summary>
        public string GetDisplayFormatDefault()
        {
            string strRetorno = string.Empty;
            if (this.DataType == DataType.Decimal || this.DataType == DataType.Double)
            {
                strRetorno = this.DisplayFormat;
                // An explicit DisplayFormat takes precedence. Otherwise the DmQtd domain gets
                // three decimals and every other domain gets two.
                if (strRetorno == string.Empty)
                {
                    if (this.Domain == typeof(DmQtd))
                        strRetorno = DISPLAY_QTD_FORMAT_DEFAULT;
                    else
                        strRetorno = DISPLAY_VALOR_FORMAT_DEFAULT;
                }
            }
            return strRetorno;
        }

        /// <summary>
        /// Texto que ira aparecer na interface
        /// </summary>
        public string DisplayText { get; set; }

        /// <summary>
        /// Maximum length of the printed label.
        /// </summary>
        public const int MAX_DESC_IMP = 12;
        private string displayTextImp = string.Empty;
        public string DisplayTextImp
        {
            get
            {
                // Escreve somente as primeiras 12 caracteres na
                // memoria do relatório
                string valor = (this.DisplayText != null && this.DisplayText.Length > MAX_DESC_IMP) ? this.DisplayText.Substring(0, 11) + "." : this.DisplayText;

                // An explicitly assigned DisplayTextImp wins over the truncated DisplayText.
                if (!this.displayTextImp.Equals(string.Empty))
                    return this.displayTextImp;

                return valor;
            }
            set { this.displayTextImp = value; }
        }

        /// <summary>
        /// Tipo da classe que ira fazer a consulta relacionada a esse campo
        /// </summary>
        private Type typeConsulta;
        public Type TypeConsulta
        {
            get { return typeConsulta; }
            set { typeConsulta = value; }
        }

        /// <summary>
        /// Campo que sera pega o retorno da consulta para essa coluna
        /// </summary>
        public string CampoRetorno { get; set; }

        /// <summary>
        /// Flag que decide se a consulta devera ser feita em tempo de execução
        /// sem a necessidade do usuario pressionar Ctrl+G, ou clicar em um botoa
        /// que dispara a consulta. Enretanto essa consulta deve ser feita quando o componente
        /// perde o foco (Lost Focus)
        /// Olhar o MetodoGen para a implementação dessa consulta
        /// </summary>
        public bool ConsultarAutomaticamente { get; set; }

        /// <summary>
        /// Tipo do objeto que sera usado para prenche os dados no combobox
        /// </summary>
        public Type DataSourceCombo { get; set; }

        /// <summary>
        /// Nome da propriedade do objeto que a propriedade da view representa para ser filtrada
        /// </summary>
        public string DataSourceComboFiltro { get; set; }

        /// <summary>
        /// Nome da propriedade do objeto que a propriedade da view representa para ser filtrada
        /// </summary>
        public string DataSourceComboOrder { get; set; }

        private Type domain;
        public Type Domain
        {
            get { return domain; }
            set
            {
                domain = value;

                // Unlike Field.Domain, this setter copies only DataType and Size, never a
                // precision.
                if (domain != null)
                {
                    Domain d = DatabaseUtils.GetDomain(domain);
                    if (d != null)
                    {
                        this.DataType = d.DataType;
                        this.Size = d.Size;
                    }
                }
            }
        }

        public DataType DataType { get; set; }
        public int Size { get; set; }

        public string Description { get; set; }

        #endregion Properties
        /// <summary>
        /// Always throws, because FieldView holds no value to write.
        /// </summary>
        public void SetValue(System.Object value, System.Object referenceObj)
        {
            throw new Exception("Operação não suportada para classe '" + typeof(FieldView).FullName + "'");
        }
    }


    /// <summary>
    /// Usada para definir campos que popularão comboboxes
    /// E ajudar a encontrar valores nas configurações do Sistema
    /// como 'CB' para tipo de Cobrança que é uma tabela do banco
    /// Decide também se a proriedade da classe 'Ramo de Atividade'
    /// sera unica e guardará o ID desse Ramo de Atividade
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ComboList : Attribute, IBaseFieldAttribute
    {
        public string PropertyName { get; set; }
        public Type PropertyType { get; set; }
        public MemberInfo PropertyInfo { get; set; }

        public string TitleColumn { get; set; }

        public bool IsDisplayMember { get; set; }

        public bool IsValueMember { get; set; }

        /// <summary>
        /// Always throws. The message names FieldView, not ComboList.
        /// </summary>
        public void SetValue(System.Object value, System.Object referenceObj)
        {
            throw new Exception("Operação não suportada para classe '" + typeof(FieldView).FullName + "'");
        }
    }

    /// <summary>
    /// Atributo que representa colunas que são geradas como detalhe da
    /// propriedade anotada contendo um resultado de um relacionamento
    /// O resultado de uma {@code IEnumerable} tbm pode ser usado para passar um
    /// resultado OUTER JOIN. Mais informações olhar documentação : Guia de Início
    /// 
    /// {@code IEnumerable} são classes que possuem GenericTypes
    /// entre eles: LinkedList<T>, List<T>, etc.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
    public class FieldDetail : Attribute, IBaseFieldAttribute
    {
        public string PropertyName { get; set; }
        public Type PropertyType { get; set; }
        public MemberInfo PropertyInfo { get; set; }

        /// <summary>
        /// Tabela de um relacionamento N:X
        /// </summary>
        public ManyToManyTable ManyToManyTable { get; set; }

        /// <summary>
        /// Campos de relacionamento das tabelas envolvidas no relacionamento N:X
        /// </summary>
        public List<RelationField> ManyFields { get; set; }


        /// <summary>
        /// Every reference is null until the mapping code fills it in. ManyFields stays null unless
        /// it is set.
        /// </summary>
        public FieldDetail()
        {
            this.PropertyName = null;
            this.PropertyType = null;
            this.PropertyInfo = null;
            this.ManyToManyTable = null;
            this.ManyFields = null;
        }

        /// <summary>
        /// Writes the loaded detail collection onto referenceObj through PropertyInfo.
        /// </summary>
        public void SetValue(System.Object value, System.Object referenceObj)
        {
            DatabaseUtils.SetValue(referenceObj, this.PropertyInfo, value);
        }
    }


    class IBaseConsulta
    {
    }
}
