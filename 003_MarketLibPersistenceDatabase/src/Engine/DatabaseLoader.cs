namespace Market.Lib.Persistence.Database.Engine
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Reflection;
    using System.Text;

    using Functions;
    using Map;
    using Log;
    using SGDB;


    /// <summary>
    /// Options passed down while loading. A null LoaderParams behaves like the defaults, through
    /// LoaderParamsHelper.
    /// </summary>
    public class LoaderParams
    {
        public object MasterObjectReference { get; set; }
        public bool LoadDetails { get; set; }
        public FieldDetail FieldDetail { get; set; }

        public LoaderParams()
        {
            // Details load by default. Set this to false to fill only the columns of the row.
            LoadDetails = true;
        }
    }

    public static partial class LoaderParamsHelper
    {
        public static object GetMasterObjectReference(this LoaderParams pars)
        {
            return pars == null ? null : pars.MasterObjectReference;
        }

        public static bool GetLoadDetails(this LoaderParams pars)
        {
            // A null parameter object still loads details.
            return pars == null ? true : pars.LoadDetails;
        }

        public static FieldDetail GetFieldDetail(this LoaderParams pars)
        {
            return pars == null ? null : pars.FieldDetail;
        }
    }

    /// <summary>
    /// Classe responsável por carregar dados de um SGBD usando a "MarketLibrary".
    /// Ela carrega os dados baseado no ResultSet (IDataReader) da consulta e nas
    /// Tables mapedas como <see cref="Table"/> com o suporte das classes <see cref="Field"/>,
    /// <see cref="FieldView"/>, <see cref="FieldDetail"/>, <see cref="ComboList"/>, <see cref="ManyToManyTable"/>,
    /// <see cref="OneToManyField"/> e <see cref="ManyToOneField"/>.
    /// </summary>
    public static class DatabaseLoader
    {
        /// <summary>
        /// Carrega os dados de <see cref="Table"/> para o objeto passado como parâmetro pelo
        /// ou pela chave primária caso seja 'filterOnlyPK = true' ou por qualquer campo/propriedade
        /// definido como <see cref="Field"/> caso seja 'filterOnlyPK = false'.
        /// </summary>
        /// <param name="obj">Uma classe Table devidamentes anotada com os atributos em tempo
        /// de execução de <see cref="Table"/>, <see cref="Field"/> e seus relacionamentos.(REQUERID);</param>
        /// <param name="filterOnlyPK">Indica se usa somente os campos da chave primária na cláusula WHERE da consulta</param>
        /// <param name="connection">Conexão onde roda a consulta.</param>
        /// <returns>True para o sucesso na obtenção dos dados, false caso nenhuma linha seja
        /// atingida.</returns>
        public static bool Load(System.Object obj, bool filterOnlyPK = true, IConnection connection = null, LoaderParams pars = null)
        {
            // Both checks run before any SQL is built.
            DatabaseUtils.CheckInstance(obj, MethodBase.GetCurrentMethod(), "Parâmetro \"obj\" não pode ser null");
            DatabaseUtils.CheckTableAnnotation(obj, MethodBase.GetCurrentMethod());

            TableAttribute tableAttr = DatabaseUtils.GetTable(obj);

            StringBuilder sqlBuilder = new StringBuilder();
            
            sqlBuilder.Append("select *\n");
            
            // connection is dereferenced here to build the SQL text.
            sqlBuilder.Append("from " + connection.GetConn().SGDB.GetSQLPart_TableName(tableAttr) + "\n");
            
            // With filterOnlyPK set to true, the WHERE clause uses only the PK values of obj. When
            // the clause is empty, every row is selected.
            string strWhere = connection.GetConn().SGDB.GetDML_Where(obj, filterOnlyPK);
            if (!strWhere.IsEmpty(true))
                sqlBuilder.Append("where " + strWhere);

            using (DataTable tbl = DatabaseUtils.ExecuteDataTable(sqlBuilder.ToString(), connection))
            {
                if (tbl.Rows.Count > 0)
                {
                    // Only the first row is copied into obj. Any further rows are ignored.
                    SetObjectValues(obj/*target*/, tbl.Rows[0]/*resultset*/, connection/*connection*/, null/*ownerObj*/);

                    if (pars.GetLoadDetails())
                    {
                        // Details are loaded after the columns, because the detail query filters
                        // on obj's values.
                        LoadDetails(obj, connection);
                    }

                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Fills each FieldDetail member of obj, or only the member called propertyName when that
        /// is given, with the rows related to obj.
        /// </summary>
        public static void LoadDetails(System.Object obj, IConnection connection = null, string propertyName = null)
        {
            var detailFields = DatabaseUtils.GetFields<FieldDetail>(obj);
            if (detailFields != null)
            {
                DatabaseUtils.CheckInstance(obj, MethodBase.GetCurrentMethod(), "Parâmetro \"obj\" não pode ser null");
                DatabaseUtils.CheckTableAnnotation(obj, MethodBase.GetCurrentMethod());

                // Builds a WHERE clause for obj and discards the result.
                DatabaseUtils.GetConnection(connection).SGDB.GetDML_Where(obj);

                foreach (KeyValuePair<FieldDetail, Object> p in detailFields)
                {
                    // Carrega as propriedades details
                    if (propertyName.IsEmpty(true) || p.Key.PropertyName.Equals(propertyName))
                    {
                        Type type = p.Key.PropertyType;

                        Type[] typeArgs = type.GetGenericArguments();
                        Boolean isCollectionType = false;

                        // A non-generic subclass of List<T> carries its element type on the base
                        // type. Such a property is rebuilt as its own type later.
                        if (typeArgs.Length == 0 && type.ExtendsOf(typeof(List<Object>)))
                        {
                            // é uma lista/array ?
                            typeArgs = type.BaseType.GetGenericArguments();
                            isCollectionType = true;
                        }

                        // que tipo colocar dentro do tipo/array da propriedade
                        // IMPORTANTE: O método 'GetSelect' verifica se o tipo colocado
                        // dentro da lista na classe que a está retornando existe.
                        if (typeArgs.Length == 1)
                        {
                            // This signature selects the overload LoadAll<T>(object filterObj,
                            // bool, IConnection, LoaderParams). Changing that overload's
                            // parameters breaks this lookup, and the lookup then throws.
                            Type[] methodLoadAll_ParamsType =
                                new Type[] { typeof(object),
                                             typeof(Boolean),
                                             typeof(IConnection),
                                             typeof(LoaderParams) };

                            Object[] methodLoadAll_ParamsValue =
                                new Object[] { obj,
                                               true,
                                               connection,
                                               new LoaderParams() {MasterObjectReference = obj, FieldDetail = p.Key}
                                               };

                            MethodInfo loadAllMethodInfo = typeof(DatabaseLoader).GetMethod("LoadAll", methodLoadAll_ParamsType);
                            if (loadAllMethodInfo == null)
                            {
                                throw new LoaderException("Internal Error: Não foi possivel encontrar o método LoadAll<T>(object, bool, IConnection, LoaderParams) na classe \"" + typeof(DatabaseLoader).Name + "\"");
                            }

                            MethodInfo loadAllGMethodInfo = loadAllMethodInfo.MakeGenericMethod(new Type[] { typeArgs[0] });

                            // Recursive: every detail row loads its own details too, because
                            // LoadDetails defaults to true.
                            Object loadAllResult = loadAllGMethodInfo.Invoke(null, methodLoadAll_ParamsValue);
                            // loadAllResult.GetType().Name -> Nome da classe Genérica criada em Runtime (List<T>).

                            if (isCollectionType && loadAllResult is System.Collections.IEnumerable)
                            {
                                // The subclass needs a public parameterless constructor and an Add
                                // method. Items are copied one by one from the List<T> result.
                                Object newInstanceCollection = Activator.CreateInstance(type);
                                System.Collections.IEnumerator enumerator = (loadAllResult as System.Collections.IEnumerable).GetEnumerator();
                                enumerator.Reset();
                                while (enumerator.MoveNext())
                                {
                                    Functions.Reflection.ExecuteMemberMethod(newInstanceCollection, "Add", enumerator.Current);
                                }
                                // When no rows are found, LoadAll returns null, so null is written
                                // to the property rather than an empty list.
                                loadAllResult = newInstanceCollection;
                            }

                            p.Key.SetValue(loadAllResult, obj);
                        }
                    }
                }
            }
        }

        public static void LoadLookups(System.Object obj, IConnection connection = null)
        {
            DatabaseUtils.CheckInstance(obj, MethodBase.GetCurrentMethod(), "Parâmetro 'obj' não pode ser null");
            DatabaseUtils.CheckTableAnnotation(obj, MethodBase.GetCurrentMethod());

            // Pega os campos e propriedades que são mapeadas com Field
            foreach (MemberInfo memberInfo in Functions.Reflection.GetFieldsAndPropertiesInfo(obj, true, true))
            {
                Field attr = memberInfo.GetCustomAttribute<Field>();

                // Somente Fields
                if (attr != null)
                {
                    // Only Field members whose type implements IMappedLookup are loaded. Each one
                    // loads separately by its own PK.
                    if (typeof(IMappedLookup).IsAssignableFrom(Functions.Reflection.GetMemberType(memberInfo)))
                    {
                        object refLookup = Functions.Reflection.GetMemberValue(obj, memberInfo);

                        // A null reference is skipped. The lookup must already hold its PK values,
                        // because Load filters on them.
                        if (refLookup != null)
                        {
                            // This call passes no LoaderParams, so the lookup's details are loaded
                            // as well.
                            Load(refLookup, true, connection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// mappedType needs a public parameterless constructor for Activator.CreateInstance.
        /// </summary>
        public static List<object> LoadAll(string sql, Type mappedType, IConnection connection = null, LoaderParams pars = null)
        {
            List<Object> objList = new List<object>();
            using (DataTable tbl = DatabaseUtils.ExecuteDataTable(sql, connection))
            {
                foreach (DataRow row in tbl.Rows)
                {
                    Object obj = Activator.CreateInstance(mappedType);
                    // The master object from pars is passed on as the owner of every row.
                    SetObjectValues(obj/*target*/, row/*resultset*/, connection/*connection*/, pars.GetMasterObjectReference()/*owner*/);

                    if (pars.GetLoadDetails())
                    {
                        LoadDetails(obj, connection);
                    }
                    objList.Add(obj);
                }
                // An empty result gives null, not an empty list. Callers must check for null.
                if (objList.Count == 0) objList = null;
            }
            return objList;
        }

        /// <summary>
        /// Carrega uma lista de objetos de um tipo específico contanto que seja anotado como Table/Field ... etc.
        /// </summary>
        /// <param name="type">Tipo da classe onde os objetos criados serão carregados.</param>
        /// <param name="filter">Cláusula where da consulta Ex..: codigo = :codigo and nome = :nome.</param>
        /// <param name="connection">Conexão onde vai ocorrer a consulta</param>
        /// <returns>Array/Lista de objetos criados a partir dos resultados obtidos pela consulta.</returns>
        public static List<object> LoadAll(Type type, IConnection connection = null, string filter = "", string groupBy = "", string orderBy = "", LoaderParams pars = null)
        {
            DatabaseUtils.CheckTableAnnotation(type, MethodBase.GetCurrentMethod());

            SelectParams selectPars = new SelectParams();
            selectPars.Where = filter;
            selectPars.GroupBy = groupBy;
            // With no orderBy given, the query orders by "1", the first selected column.
            selectPars.OrderBy = orderBy.IsEmpty(true) ? "1" : orderBy;

            // connection is dereferenced to get the database dialect used for the select.
            string strSelect = connection.GetConn().SGDB.GetSelect(type, selectPars);
            return LoadAll(strSelect, type, connection, pars);
        }

        public static List<T> LoadAll<T>(string sql, IConnection connection = null, LoaderParams pars = null) where T : class, new()
        {
            List<T> objList = new List<T>();
            using (DataTable tbl = DatabaseUtils.ExecuteDataTable(sql, connection))
            {
                foreach (DataRow row in tbl.Rows)
                {
                    T obj = new T();

                    SetObjectValues(obj/*target*/, row/*resultset*/, connection/*connection*/, pars.GetMasterObjectReference()/*owner*/);

                    if (pars.GetLoadDetails())
                    {
                        LoadDetails(obj, connection);
                    }
                    objList.Add(obj);
                }
                // No rows gives null, as in the non-generic overload.
                if (objList.Count == 0) objList = null;
            }
            return objList;
        }


        /// <summary>
        /// Carrega uma lista de objetos do Tipo T, onde se a propriedade da classe for diferente de 'null' então
        /// adicionada como filtro na consulta caso contrario ignora a propriedade.
        /// </summary>
        /// <typeparam name="T">Tipo Table que deseja fazer a consulta e criar os objetos.</typeparam>
        /// <param name="filterObj">Objeto a ser colocado como filtro, onde suas propriedades que diferem de 'null' serão
        /// utilizadas como filtros (Ex....: where propriedade1 = :valorPropriedade1)</param>
        /// <param name="OnlyFilterPK">true->Filtra somente pela Chave Primária; false-> filtra por todas as propriedades com valores !=null
        /// </param>
        /// <param name="connection">Conexão com o banco de dados onde guarda os dados para criação dos objetos.</param>
        /// <returns>Retorna um conjunto de objetos do tip passado como parâmetro.</returns>
        public static List<T> LoadAll<T>(System.Object filterObj, bool filterOnlyPK = true, IConnection connection = null, LoaderParams pars = null) where T : class, new()
        {
            DatabaseUtils.CheckInstance(filterObj, MethodBase.GetCurrentMethod(), "Parâmetro \"filterObj\" não pode ser null!");
            DatabaseUtils.CheckTableAnnotation(typeof(T), MethodBase.GetCurrentMethod());

            ISGDB sgdb = connection.GetConn().SGDB;
            // With filterOnlyPK set to false, the WHERE clause comes from all non-null mapped
            // properties of filterObj.
            string strWhere = sgdb.GetDML_Where(filterObj/*target*/, filterOnlyPK);

            SelectParams selectPars = new SelectParams();
            selectPars.Where = strWhere;

            string strSelect = sgdb.GetSelect(typeof(T), selectPars);

            return LoadAll<T>(strSelect, connection, pars);
        }

        /// <summary>
        /// Carrega uma lista de objetos do Tipo T, onde se a propriedade da classe for diferente de 'null' então
        /// adicionada como filtro na consulta caso contrario ignora a propriedade.
        /// </summary>
        /// <typeparam name="T">Tipo Table que deseja fazer a consulta e criar os objetos.</typeparam>
        /// <param name="connection">Conexão com o banco de dados onde guarda os dados para criação dos objetos.</param>
        /// <returns>Retorna um conjunto de objetos do tip passado como parâmetro.</returns>
        public static List<T> LoadAll<T>(IConnection connection = null, LoaderParams pars = null) where T : class, new()
        {
            DatabaseUtils.CheckTableAnnotation(typeof(T), MethodBase.GetCurrentMethod());

            ISGDB sgdb = connection.GetConn().SGDB;

            // No SelectParams, so the select has no filter and returns every row.
            string strSelect = sgdb.GetSelect(typeof(T), null);

            return LoadAll<T>(strSelect, connection, pars);
        }

        /// <summary>
        /// Carrega o primeiro objeto encontrado que obedece a condição do objeto
        /// </summary>
        /// <typeparam name="T">Tipo Table que deseja fazer a consulta e criar o objeto.</typeparam>
        /// <param name="connection">Conexão com o banco de dados onde guarda os dados para criação dos objetos.</param>
        public static T LoadFirst<T>(string sql, IConnection connection = null, LoaderParams pars = null) where T : class, new()
        {
            List<T> lstObj = LoadAll<T>(sql, connection, pars);
            // The list can be null as well as empty, because LoadAll returns null when no rows are
            // found.
            if (lstObj.IsEmpty()) return null;

            return lstObj[0];
        }

        /// <summary>
        /// Carrega o primeiro objeto encontrado que obedece a condição do objeto
        /// </summary>
        /// <typeparam name="T">Tipo Table que deseja fazer a consulta e criar o objeto.</typeparam>
        /// <param name="filterObj">Objeto a ser colocado como filtro, onde suas propriedades que diferem de 'null' serão
        /// utilizadas como filtros (Ex....: where propriedade1 = :valorPropriedade1)</param>
        /// <param name="OnlyFilterPK">true->Filtra somente pela Chave Primária; false-> filtra por todas as propriedades com valores !=null
        /// </param>
        /// <param name="connection">Conexão com o banco de dados onde guarda os dados para criação dos objetos.</param>
        public static T LoadFirst<T>(System.Object filterObj, bool filterOnlyPK = true, IConnection connection = null, LoaderParams pars = null) where T : class, new()
        {
            List<T> lstObj = LoadAll<T>(filterObj, filterOnlyPK, connection, pars);
            // All matching rows are still loaded, with details, before the first one is taken.
            if (lstObj.IsEmpty()) return null;

            return lstObj[0];
        }

        /// <summary>
        /// Carrega o primeiro objeto encontrado que obedece a condição do objeto
        /// </summary>
        /// <typeparam name="T">Tipo Table que deseja fazer a consulta e criar o objeto.</typeparam>
        /// <param name="connection">Conexão com o banco de dados onde guarda os dados para criação dos objetos.</param>
        public static T LoadFirst<T>(IConnection connection = null, LoaderParams pars = null) where T : class, new()
        {
            List<T> lstObj = LoadAll<T>(connection, pars);
            // Reads the whole table before taking the first row.
            if (lstObj.IsEmpty()) return null;

            return lstObj[0];
        }

        private static void SetObjectValues(System.Object obj, DataRow row, IConnection connection, Object ownerObj)
        {
            if (obj == null || row == null)
            {
                MException ex = new MException("[" + typeof(DatabaseLoader).FullName + "->SetObjectValues(object, IDataReader)] Parâmetro \"obj\" e/ou \"row\" não podem ser null!");
                if (LogManager.Enabled)
                    LogManager.Instance.Error(ex, "Erro ao atribuir valores retornados da base de dados para o objeto", typeof(DatabaseLoader), "SetObjectValues(object, IDataReader)", true);
                throw ex;
            }

            // Only members that carry Field are filled. Other members keep their current values.
            foreach (MemberInfo memberInfo in Functions.Reflection.GetFieldsAndPropertiesInfo(obj.GetType()))
            {
                Field attr = DatabaseUtils.GetField<Field>(memberInfo);

                // Somente Fields
                if (attr != null)
                {
                    // usado como default caso a coluna não seja encontrada!
                    if (attr.Name == null || attr.Name.Equals(string.Empty))
                        throw new Exception("ERRO INTERNO: Anotação Field.Name do objeto " + obj.GetType().ToString() + " está vazia");

                    // The Description check is switched on globally through MarketLibraryParams,
                    // and lookup objects are exempt from it.
                    if (MarketLibraryParams.ValidateFieldDescriptionRequired
                        && (!(obj is IMappedLookup)))
                    {
                        if (attr.Description == null || attr.Description.Equals(string.Empty))
                            throw new Exception("ERRO INTERNO: Anotação Field.Description do objeto " + obj.GetType().ToString() + " está vazia");
                    }

                    // Pega o tipo da propriedade que esta anotada
                    System.Type memberType = DatabaseUtils.GetMemberType(memberInfo);
                    
                    // Pega o valor diretamente do resultado da consulta
                    Object value = row.GetValue(attr.Name, false);

                    // The first static method of the domain marked DomainInterceptValue with type
                    // GetObjectValue transforms the raw value. Only that one method runs.
                    if (attr.Domain != null)
                    {
                        // Caso seja um método estático que intercepta esse atributo
                        // então usa esse método implementado na classe Dominio para 
                        // decidir o que será colocado de valor da propriedade dessa classe
                        foreach (MethodInfo mi in attr.Domain.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                        {
                            DomainInterceptValue attrMethod = mi.GetCustomAttribute<DomainInterceptValue>();
                            if (attrMethod != null)
                            {
                                if (attrMethod.Type == DomainInterceptValueType.GetObjectValue)
                                {
                                    // The interceptor receives the raw column value as its only
                                    // argument, and its return value replaces it.
                                    value = mi.Invoke(null, new object[] { value });
                                    break;
                                }
                            }
                        }
                    }


                    // Enums are checked first, so null enum values also go through
                    // SetObjectValueFieldEnum.
                    if(Functions.Reflection.IsEnum(memberType))
                    {
                        DatabaseUtils.SetObjectValueFieldEnum(obj, attr, value, memberType);
                    }
                    /* IMPORTANTE: Construção Acoplada da classe DatabaseLoder a classe DatabaseUtils! */
                    else if (value != null
                                && (!Functions.Reflection.IsPrimitiveType(memberType))
                                && (!memberType.IsEquivalentTo(typeof(System.Collections.IEnumerable))))
                    {
                        // Non-null values for class-typed members go through DatabaseUtils, which
                        // receives the connection and the owner object.
                        DatabaseUtils.SetObjectValueFieldClass(obj, attr, value, memberType, connection, ownerObj);
                    }
                    else // tipos primitivos ou sistem.object, ou com valores nulos
                    {
                        // Primitives, null values and members typed as IEnumerable are assigned
                        // directly.
                        DatabaseUtils.SetValue(obj, memberInfo, value);
                    }
                }
            }
        }
    }
}
