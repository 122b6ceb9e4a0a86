/*
 * Builds SQL text for persisted objects: insert, update, delete, where clauses, selects and DDL
 * for schemas, domains and tables. Object-level methods check the instance and its table
 * annotation, have DatabaseUtils collect a Field-to-value dictionary filtered by a predicate, then
 * pass it to a dictionary-level overload that concatenates the statement. Every piece of text goes
 * through the GetSQLPart_ methods, which a subclass overrides per SGDB together with SupportSchema
 * and the abstract GetSQLPart_CreateObjectDataType. Connection is dereferenced for DefaultValues
 * by insert and update, so it must be set before those are called.
 */
using Market.Lib.Functions;
using Market.Lib.Persistence.Database.Engine;
using Market.Lib.Persistence.Database.Map;
using Market.Lib.Persistence.Log;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Market.Lib.Persistence.Database.SGDB
{
    public abstract class CustomSGDB : ISGDB
    {
        /// <summary>
        /// Only its DefaultValues is read here, passed to DatabaseUtils.GetFieldsToPersist by
        /// GetDML_Insert and GetDML_Update.
        /// </summary>
        public IConnection Connection { get; set; }
        
        /// <summary>
        /// When false, table and domain names are written without a schema prefix and
        /// GetSQL_CreateSchema(Type) returns null.
        /// </summary>
        public abstract bool SupportSchema { get; }

        /// <summary>
        /// Gera uma instrução de inserção para persistir o valor do objeto(obj passado como parâmetro)
        /// </summary>
        /// <param name="obj">valores a serem persistidos</param>
        /// <returns>instrução SQL</returns>
        public virtual string GetDML_Insert(object obj, out bool hasReturningClause)
        {
            DatabaseUtils.CheckInstance(obj, MethodInfo.GetCurrentMethod(), "Parâmetro de novos valores(obj) não pode ser null");
            DatabaseUtils.CheckTableAnnotation(obj, MethodInfo.GetCurrentMethod());

            TableAttribute table = DatabaseUtils.GetTable(obj);
            // A field is inserted only if its value is non-null, it is not flagged HideInInsert,
            // and, for an auto-increment field, Number.TryStrToInt gives a non-zero result for its
            // value text.
            Dictionary<Field, object> values = DatabaseUtils.GetFieldsToPersist(obj, Connection.DefaultValues,
                                  (field, value) => value != null && (!field.AutoIncrement || Number.TryStrToInt(value.ToString(), 0) != 0) && !(field.Flags.HasFlag(FieldFlags.HideInInsert)));
            #region [campos no returning]
            // Every auto-increment field goes into the returning list, whatever its value, so
            // generated keys can be read back.
            Dictionary<Field, object> fieldsReturning = DatabaseUtils.GetFields<Field>(obj, (field, value) => field.AutoIncrement);
            #endregion
            // Only the keys matter for the returning list; their values are ignored.
            string resultSQL = GetDML_Insert(table, values, fieldsReturning != null ? fieldsReturning.Keys : null);
            // Tells the caller whether the statement returns rows to read.
            hasReturningClause = !DictionaryHelper.IsEmpty(fieldsReturning);
            return resultSQL;
        }

        public virtual string GetDML_Insert(TableAttribute table, Dictionary<Field, object> values, IEnumerable<Field> returningFields)
        {
            string result = null;
            if (values != null)
            {
                result = $"insert into {this.GetSQLPart_TableName(table)}(";
                // Columns and values are written in two passes over the same dictionary with the
                // same null test, so the nth column lines up with the nth value.
                foreach (KeyValuePair<Field, object> pair in values)
                {
                    if (pair.Value != null)
                        result += $"{this.GetSQLPart_FieldName(pair.Key)}, ";
                }
                // Removing the last two characters drops the trailing ", ". Example: values
                // {codigo: null, nome: "A"} on table tab give "insert into tab(nome)\nvalues("
                // before the value pass.
                result = $"{result.Remove(result.Length - 2)})\nvalues(";
                foreach (KeyValuePair<Field, object> pair in values)
                {
                    if (pair.Value != null)
                    {
                        result += $"{this.GetSQLPart_FieldValue(pair.Key, pair.Value)}, ";
                    }
                }
                result = result.Remove(result.Length - 2) + ")";
                // With returningFields [id] the statement ends ")\nreturning id;"; with none or
                // null it just ends ");".
                if ((returningFields != null) && returningFields.Count() > 0)
                {
                    result += "\nreturning ";
                    foreach (Field returningField in returningFields)
                    {
                        result += $"{this.GetSQLPart_FieldName(returningField)}, ";
                    }
                    result = result.Remove(result.Length - 2) + ";";
                }
                else
                {
                    result += ";";
                }
            }
            return result;
        }

        /// <summary>
        /// Gera uma instrução de atualização para persistir o valor do objeto(newObj passado como parâmetro)
        /// </summary>
        /// <param name="newObj">novos valores a serem persistidos</param>
        /// <param name="oldObj">(opcional) valores antigos, para comparação</param>
        /// <returns>instrução SQL</returns>
        public virtual string GetDML_Update(object newObj, object oldObj)
        {
            DatabaseUtils.CheckInstance(newObj, MethodInfo.GetCurrentMethod(), "Parâmetro de novos valores(newValues) não pode ser null");
            // New values skip fields flagged HideInUpdate; old values are collected unfiltered and
            // without defaults, only for comparison.
            Dictionary<Field, object> newValues = DatabaseUtils.GetFieldsToPersist(newObj, this.Connection.DefaultValues,
                                  (field, value) => !(field.Flags.HasFlag(FieldFlags.HideInUpdate)));
            Dictionary<Field, object> oldValues = DatabaseUtils.GetFieldsToPersist(oldObj, null, null);
            Dictionary<Field, object> arrToPersist = null;
            // With an old object only fields present in both and whose values differ are kept:
            // null against non-null in either direction, or Equals false. Example: old {nome: "A",
            // qtd: 1} and new {nome: "B", qtd: 1} keep only nome. Fields missing from the old
            // values are not updated.
            if (oldValues != null)
            {
                arrToPersist = new Dictionary<Field, object>();
                foreach (KeyValuePair<Field, object> pair in newValues)
                {
                    if (oldValues.ContainsKey(pair.Key))
                    {
                        object value = oldValues[pair.Key];
                        if ((value == null && pair.Value != null) || (value != null && pair.Value == null) || (value != null && !value.Equals(pair.Value)))
                        {
                            arrToPersist.Add(pair.Key, pair.Value);
                        }
                    }
                }
            }
            else
            {
                arrToPersist = newValues;
            }

            string result = null;
            // With no field to write the method returns null, and the table annotations are only
            // checked when there is something to write.
            if (arrToPersist.Count > 0)
            {
                if (oldObj != null)
                {
                    DatabaseUtils.CheckTableAnnotation(oldObj, MethodInfo.GetCurrentMethod());
                }
                DatabaseUtils.CheckTableAnnotation(newObj, MethodInfo.GetCurrentMethod());
                // The key comes from the old object when given, so a row whose key was changed in
                // newObj is still found by its previous key values.
                Dictionary<Field, object> arrPKValues = DatabaseUtils.GetFieldsToPersist((oldObj != null ? oldObj : newObj), null,
                                                            (f, v) => f.IsPK);
                // ignoreEmptyWhere is false, so the overload throws when the chosen object yields
                // no key fields.
                result = this.GetDML_Update(DatabaseUtils.GetTable(newObj), arrToPersist, arrPKValues, false);
            }
            return result;
        }

        /// <summary>
        /// Gera uma instrução de atualização para persistir o valor do objeto(obj passado como parâmetro)
        /// </summary>
        /// <param name="obj">valores a serem persistidos</param>
        /// <returns>instrução SQL</returns>
        public virtual string GetDML_Update(object obj)
        {
            // Without an old object there is no comparison: every field not hidden for update is
            // written, filtered by obj's own key.
            return GetDML_Update(obj, null);
        }

        /// <summary>
        /// Gera uma instrução de atualização para persistir o valor do parametro values, usando
        ///  o campos do parâmetro where como como filtro para a atualização.
        /// O parâmetro ignoreEmptyWhere indica se a instrução de atualização deve prosseguir se
        ///  o Dictionary enviado como parâmetro em "where" estiver vazio.
        /// </summary>
        /// <param name="table">tabela do SGDB onde obter os bindings</param>
        /// <param name="values">dictionary com os campos a serem atualizados(valores)</param>
        /// <param name="where">dictionary com os campos a serem usados como filtro para a atualização(valores)</param>
        /// <param name="ignoreEmptyWhere">se true não gera uma exceção caso o Dictionary indicado em "where" esteja vazio</param>
        /// <returns>instrução SQL</returns>
        public virtual string GetDML_Update(TableAttribute table, Dictionary<Field, object> values, Dictionary<Field, object> where, bool ignoreEmptyWhere = false)
        {
            string result = null;
            // Checked before values, so a missing filter throws even when there is nothing to
            // update; the exception is logged first when logging is enabled.
            if (DictionaryHelper.IsEmpty(where) && !ignoreEmptyWhere)
            {
                MException ex = new MException("[" + typeof(CustomSGDB) + ".GetDM_Update(TableAttribute, Dictionary, Dictionary, bool)]"
                                               + " Erro ao obter clausula \"where\" para o SQL.\nNenhum campo informado no parâmetro \"where\".");
                if (LogManager.Enabled)
                {
                    LogManager.Instance.Error(ex);
                }
                throw ex;
            }
            // Null or empty values give a null result instead of a statement.
            if (!DictionaryHelper.IsEmpty(values))
            {
                result = "update " + this.GetSQLPart_TableName(table) + "\nset\n";
                foreach (KeyValuePair<Field, object> pair in values)
                {
                    result += "  " + this.GetSQLPart_FieldName(pair.Key) + " = " + this.GetSQLPart_FieldValue(pair.Key, pair.Value) + ",\n";
                }
                // The trim drops the trailing ",\n". The where overload runs with filterOnlyPK
                // true, so only IsPK entries of where filter the update; with ignoreEmptyWhere and
                // an empty where no where clause is added and the update applies to every row.
                result = result.Remove(result.Length - 2) + (DictionaryHelper.IsEmpty(where) ? "" : "\nwhere " + this.GetDML_Where(where, true)) + ";";
            }
            return result;
        }

        /// <summary>
        /// Gera uma instrução de exclusão para o objeto(obj passado como parâmetro)
        /// </summary>
        /// <param name="obj">valores a excluir</param>
        /// <param name="onlyPK">indica se deve excluir utilizando apenas as informações dos campos da chave primária</param>
        /// <returns>instrução SQL</returns>
        public virtual string GetDML_Delete(object obj, bool onlyPK = true, bool ignoreEmptyWhere = false)
        {
            DatabaseUtils.CheckInstance(obj, MethodInfo.GetCurrentMethod(), "Parâmetro de valores a excluir(obj) não pode ser null");
            DatabaseUtils.CheckTableAnnotation(obj, MethodInfo.GetCurrentMethod());
            // With onlyPK every primary key field is collected; otherwise every mapped field is,
            // whatever its value.
            Dictionary<Field, object> values = DatabaseUtils.GetFieldsToPersist(obj, null, (f, v) => !onlyPK || f.IsPK);

            return GetDML_Delete(DatabaseUtils.GetTable(obj), values, onlyPK, ignoreEmptyWhere);
        }

        /// <summary>
        /// Gera uma instrução de exclusão para dados contidos no Dictionary indicado com parâmetro(where)
        /// </summary>
        /// <param name="table">tabela do SGDB onde obter os bindings</param>
        /// <param name="where">dictionary com os campos a serem usados como filtro para a exclusão(valores)</param>
        /// <param name="onlyPK">indica se deve excluir utilizando apenas as informações dos campos da chave primária</param>
        /// <param name="ignoreEmptyWhere">se true não gera uma exceção caso o Dictionary indicado em "where" esteja vazio</param>
        /// <returns>instrução SQL</returns>
        public virtual string GetDML_Delete(TableAttribute table, Dictionary<Field, object> where, bool onlyPK = true, bool ignoreEmptyWhere = false)
        {
            string result = null;
            // A null or empty where returns null without throwing, unlike GetDML_Update.
            if (!DictionaryHelper.IsEmpty(where))
            {
                // In key mode this yields an empty string when none of the entries is IsPK, which
                // is the case the check below rejects.
                string whereStatement = this.GetDML_Where(where, onlyPK);
                if (StringHelper.IsEmpty(whereStatement, true) && !ignoreEmptyWhere)
                {
                    MException ex = new MException("[" + typeof(CustomSGDB) + ".GetDML_Delete(TableAttribute, Dictionary, bool, bool)]"
                                                    + " Erro ao obter clausula \"where\" para o SQL.\nNenhum campo foi identificado para montar a cláusula \"where\".");
                    if (LogManager.Enabled)
                    {
                        LogManager.Instance.Error(ex);
                    }
                    throw ex;
                }
                // With ignoreEmptyWhere and no usable field the statement is a bare "delete from
                // tab;" that applies to every row.
                result = "delete from " + this.GetSQLPart_TableName(table) + (StringHelper.IsEmpty(whereStatement, true) ? "" : "\nwhere " + whereStatement) + ";";
            }
            return result;
        }

        /// <summary>
        /// Gera o where_statement dos comandos de DML baseando-se nos dados do obj(parâmetro)
        /// </summary>
        /// <param name="obj">objeto para a geração do where</param>
        /// <param name="filterOnlyPK">indica se deve filtrar apenas os campos da chave primária</param>
        /// <returns>caso encontre campo para filtrar, retorna uma string com a cláusula "where". Caso contrário retorna null.</returns>
        public virtual string GetDML_Where(object obj, bool filterOnlyPK = true, string alias = "")
        {
            DatabaseUtils.CheckTableAnnotation(obj, MethodInfo.GetCurrentMethod());
            string result = null;
            TableAttribute table = DatabaseUtils.GetTable(obj);
            if (table != null)
            {
                // In key mode every IsPK field is collected, null or not; otherwise only fields
                // with a non-null value. Nothing collected throws, since no filter can be built.
                Dictionary<Field, object> values = DatabaseUtils.GetFieldsToPersist(obj, null,
                                                        (f, v) => (filterOnlyPK && f.IsPK) || (!filterOnlyPK && v != null));
                if (DictionaryHelper.IsEmpty(values))
                {
                    MException ex = new MException("[" + typeof(CustomSGDB) + ".GetDML_WhereStatement(obj)]"
                                                   + " Erro ao obter clausula 'where' para o SQL.\nNenhuma anotação de chave primária(IsPK) na classe '" + obj.GetType().FullName + "'.");
                    if (LogManager.Enabled)
                    {
                        LogManager.Instance.Error(ex);
                    }
                    throw ex;
                }
                if (values != null && values.Count > 0)
                {
                    result = "";
                    foreach (KeyValuePair<Field, object> pair in values)
                    {
                        // Key mode skips key fields whose value is null; value mode skips empty
                        // strings, so a partly filled object filters only on what was set.
                        if (!filterOnlyPK || !pair.Key.IsPK || pair.Value != null)
                            if (filterOnlyPK || !(typeof(string).IsAssignableFrom(pair.Key.PropertyType) && pair.Value.Equals(string.Empty)))
                            {
                                result += $"{(alias.IsEmpty(true) ? "" : alias + ".") + this.GetSQLPart_FieldName(pair.Key)} = {this.GetSQLPart_FieldValue(pair.Key, pair.Value)}\nand   ";
                            }
                        //valores vazios do tipo String serão desprezados, pois são considerados
                        //partial_key
                    }
                    // Each condition ends with "\nand   ", seven characters (newline, "and", three
                    // spaces), so cutting seven drops the last joiner. Example: id 5 and loja 2
                    // give "id = 5\nand   loja = 2". If every field was skipped the result stays
                    // "".
                    if (result.Length >= 7)
                    {
                        result = result.Remove(result.Length - 7);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Gera o where_statement dos comandos de DML baseando-se nos dados do dictionary
        /// </summary>
        /// <param name="values">campos e valores</param>
        /// <returns>um string com a cláusula PK para o SQL</returns>
        public virtual string GetDML_Where(Dictionary<Field, object> values, bool filterOnlyPK = true, string alias = "")
        {
            string result = null;
            // An empty dictionary is the only case that throws; key mode with no IsPK entry
            // returns "" instead, which callers test for.
            if (DictionaryHelper.IsEmpty(values))
            {
                MException ex = new MException("[" + typeof(CustomSGDB) + ".GetDML_WhereStatement(Dictionary, bool, string)]"
                                               + " Erro ao obter clausula 'where' para o SQL.\nNenhum valor informado para geração da cláusula \"where\".");
                if (LogManager.Enabled)
                {
                    LogManager.Instance.Error(ex);
                }
                throw ex;
            }
            result = "";
            foreach (KeyValuePair<Field, object> pair in values)
            {
                // A null value becomes "is null" because GetSQLPart_FieldValue renders null as the
                // literal null. Example, key mode off, alias "a": {id: 5, obs: null} gives "a.id =
                // 5\nand   a.obs is null".
                if (!filterOnlyPK || pair.Key.IsPK)
                    result += $"{(alias.IsEmpty(true) ? "" : alias + ".") + this.GetSQLPart_FieldName(pair.Key)} {(pair.Value == null ? "is" : "=")} {this.GetSQLPart_FieldValue(pair.Key, pair.Value)}\nand   ";
            }
            if (result.Length >= 7)
            {
                result = result.Remove(result.Length - 7);
            }
            return result;
        }

        public virtual string GetSelect(Type type, SelectParams pars = null)
        {
            string sqlSelect;
            string sqlFrom;
            // A FieldDetail switches to a many-to-many read: the link table, alias tl, is joined
            // to the mapped table, alias tr, and only tr columns are selected.
            if (pars.GetFieldDetail() != null)
            {
                sqlSelect = "select tr.*\n";
                sqlFrom = $"from {this.GetSQLPart_TableName(pars.FieldDetail.ManyToManyTable)} tl\n"
                            + $"      join {this.GetSQLPart_TableName(type)} tr\n";
                string sqlOn = "";
                // Only ManyToOneField relations add join conditions, each matching LeftName on the
                // link table to RightName on the target, chained with "and".
                foreach (RelationField relation in pars.FieldDetail.ManyFields)
                {
                    if (relation is ManyToOneField)
                    {
                        sqlOn += (sqlOn.IsEmpty(true) ? "" : "and ") + $"tl.{relation.LeftName} = tr.{relation.RightName}\n";
                    }
                }
                sqlFrom += $"        on {sqlOn}";
            }
            else
            {
                sqlSelect = "select *\n";
                sqlFrom = $"from {this.GetSQLPart_TableName(DatabaseUtils.GetTable(type))}\n";
            }

            // Each optional clause is added only when its text is not blank; the helpers return
            // null for a null pars, so pars may be null in the plain branch.
            return sqlSelect
                    + sqlFrom
                    + (!pars.GetWhere().IsEmpty(true) ? $"where {pars.Where}\n" : "")
                    + (!pars.GetGroupBy().IsEmpty(true) ? $"group by {pars.GroupBy}\n" : "")
                    + (!pars.GetOrderBy().IsEmpty(true) ? $"order by {pars.OrderBy}\n" : "");
        }

        public virtual string GetSelect(object obj, SelectParams pars = null)
        {
            // The object's primary key values form the base filter; this throws when no key field
            // is collected, as GetDML_Where(object) does.
            string sqlWhere = this.GetDML_Where(obj);
            if (!pars.GetWhere().IsEmpty(true))
            {
                // A caller's Where is ANDed after the key filter.
                sqlWhere += (sqlWhere.IsEmpty(true) ? "" : " and ") + pars.Where;
            }
            if (pars == null && !sqlWhere.IsEmpty(true))
            {
                pars = new SelectParams();
            }
            // The combined filter overwrites Where in the caller's SelectParams instance before
            // delegating with the object's runtime type.
            if (pars != null)
            {
                pars.Where = sqlWhere;
            }
            return this.GetSelect(obj.GetType(), pars);
        }

        public virtual string GetSQLPart_FieldDeclaration(Field field)
        {
            string declaration = field.Name + " ";
            // A field without a domain gets a concrete type from the subclass; one with a domain
            // is declared by the domain's name.
            if (field.Domain == null)
            {
                declaration += this.GetSQLPart_CreateObjectDataType(field);
            }
            else
            {
                declaration += this.GetSQLPart_DomainName(field.Domain);
            }

            // not null comes from the field itself or from the Domain attribute resolved from its
            // domain class.
            if (field.NotNull || (field.Domain != null && Engine.DatabaseUtils.GetDomain(field.Domain).NotNull))
            {
                declaration += " not null";
            }
            return declaration;
        }

        public virtual string GetSQLPart_DomainName(Domain domain)
        {
            // Schema prefix only when the SGDB supports schemas and Schema is not the empty
            // string; a null domain gives null.
            return (domain != null ? (this.SupportSchema && !("".Equals(domain.Schema)) ? domain.Schema + "." : "") + domain.Name : null);
        }

        public virtual string GetSQLPart_DomainName(Type mappedDomain)
        {
            return this.GetSQLPart_DomainName(DatabaseUtils.GetDomain(mappedDomain));
        }

        public virtual string GetSQLPart_TableName(TableAttribute table)
        {
            // Same rule as for domains: with schema support, Schema "vendas" and Name "item" give
            // "vendas.item"; a null table gives null.
            return (table != null ? (this.SupportSchema && !("".Equals(table.Schema)) ? table.Schema + "." : "") + table.Name : null);
        }

        public virtual string GetSQLPart_TableName(Type mappedTable)
        {
            return this.GetSQLPart_TableName(DatabaseUtils.GetTable(mappedTable));
        }

        public virtual string GetSQLPart_TableName(object mappedTable)
        {
            return this.GetSQLPart_TableName(DatabaseUtils.GetTable(mappedTable));
        }

        /// <summary>
        /// Names are written as mapped, without quoting; subclasses may override.
        /// </summary>
        public virtual string GetSQLPart_FieldName(Field field)
        {
            return field.Name;
        }

        public virtual string GetSQLPart_FieldValue(Field field, object value)
        {
            // Checked first, so null never reaches the casts below and renders unquoted.
            if (value == null)
            {
                return "null";
            }
            // Type details come from the field itself or, when it names a domain class, from that
            // class's Domain attribute; a domain class without one throws.
            FieldTypeDefinition definition = null;
            if (field.Domain == null)
            {
                definition = field;
            }
            else
            {
                definition = DatabaseUtils.GetDomain(field.Domain);
                if (definition == null)
                {
                    throw new MException("Domínio de dados inválido!");
                }
            }

            string sqlValue = null;
            // ValueIsSQL values go in as an expression in parentheses, neither formatted nor
            // quoted: value "current_date" renders "(current_date)".
            if (field.Flags.HasFlag(FieldFlags.ValueIsSQL))
                sqlValue += "(" + value.ToString() + ")";
            else
            {
                switch (definition.DataType)
                {
                    case DataType.Boolean:
                        // The value must be a bool here, or the cast throws.
                        sqlValue = this.GetSQLPart_FieldValueBoolean((bool)value);
                        break;
                    case DataType.Numeric:
                    case DataType.Double:
                    case DataType.Decimal:
                        // Replacing commas makes decimal text independent of culture: 12,5 printed
                        // under a comma-decimal culture becomes 12.5.
                        sqlValue = value.ToString().Replace(",", ".");
                        break;
                    case DataType.Date:
                        // Date, Time and DateTime values must be DateTime instances for these
                        // casts.
                        sqlValue = DateTimeHelper.FormatoDataDB((DateTime)value);
                        break;
                    case DataType.Time:
                        sqlValue = DateTimeHelper.FormatoHoraDB((DateTime)value);
                        break;
                    case DataType.DateTime:
                        sqlValue = DateTimeHelper.FormatoDataHoraDB((DateTime)value);
                        break;
                    default:
                        sqlValue = value.ToString();
                        break;
                }

                // Quoting depends only on the data type; inner single quotes are doubled, so
                // D'Agua becomes 'D''Agua'.
                if (DataTypeHelper.RequireQuote(definition.DataType))
                {
                    sqlValue = "'" + sqlValue.Replace("'", "''") + "'";
                }
            }
            return sqlValue;
        }

        /// <summary>
        /// Literal for Boolean-typed values; overriding it changes every boolean written by
        /// GetSQLPart_FieldValue.
        /// </summary>
        public virtual string GetSQLPart_FieldValueBoolean(bool value)
        {
            return value ? "true" : "false";
        }

        public virtual string GetSQL_CreateSchema(string schemaName)
        {
            // Returns null, meaning nothing to create, for a null or blank name and for "public".
            return (schemaName == null || schemaName.Trim().Equals("") || schemaName.Equals("public") ? null : "create schema " + schemaName + ";");
        }

        public virtual string GetSQL_CreateSchema(Type databaseObject)
        {
            // The schema name is read from the mapped type only when the SGDB supports schemas.
            if (this.SupportSchema)
            {
                string schemaName = DatabaseUtils.GetSchema(databaseObject);
                return this.GetSQL_CreateSchema(schemaName);
            }
            return null;
        }

        public virtual string GetSQL_CreateDomain(Domain domain)
        {
            // The name follows the same schema rule as tables, and the type comes from the same
            // abstract method that types plain fields.
            return "create Domain " + this.GetSQLPart_DomainName(domain) + " " + this.GetSQLPart_CreateObjectDataType(domain);
        }

        /// <summary>
        /// Each SGDB turns a FieldTypeDefinition, either a Field or a Domain, into its column type
        /// text.
        /// </summary>
        public abstract string GetSQLPart_CreateObjectDataType(FieldTypeDefinition dataType);


        public virtual string GetSQL_CreateTable(Type databaseTable)
        {
            string result = "create table " + this.GetSQLPart_TableName(databaseTable) + "(\n";
            // Fields appear in the order DatabaseUtils.GetFields returns them, one declaration per
            // line.
            foreach (Field field in DatabaseUtils.GetFields<Field>(databaseTable, null))
            {
                result += "  " + this.GetSQLPart_FieldDeclaration(field) + ",\n";
            }
            // Removes only the last comma and keeps its newline, so fields id and nome give
            // "create table tab(\n  id ...,\n  nome ...\n)" with no semicolon.
            result = result.Remove(result.Length - 2, 1);
            result += ")";
            return result;
        }
    }
}
