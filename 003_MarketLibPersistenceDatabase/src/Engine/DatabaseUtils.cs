namespace Market.Lib.Persistence.Database.Engine
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;

    using Functions;
    using Map;
    using Log;
    using SGDB;

    /// <summary>
    /// Núcleo do mapeamento: lê as anotações (Table, Field, FieldView, FieldDetail, Domain),
    /// obtém os valores a persistir e atribui aos objetos os valores lidos da base de dados.
    /// </summary>
    public static class DatabaseUtils
    {
        /// <summary>
        /// Conexão usada quando nenhuma é informada. Fica null até que alguém a atribua.
        /// </summary>
        public static IConnection DefaultConnection { get; set; }

        public static IConnection GetConnection(IConnection connection)
        {
            return connection.GetConn();
        }

        public static void CheckInstance(object obj, MethodBase caller, string message)
        {
            if (obj == null)
            {
                Throw(caller, message);
            }
        }

        /// <summary>
        /// obj pode ser o objeto ou o seu Type.
        /// </summary>
        public static void CheckTableAnnotation(object obj, MethodBase caller)
        {
            if (obj == null || GetTable(obj) == null)
            {
                Throw(caller, "Classe '" + (obj == null ? "null" : (obj as Type ?? obj.GetType()).FullName) + "' não anotada com TableAttribute");
            }
        }

        private static void Throw(MethodBase caller, string message)
        {
            MException ex = new MException("[" + caller.DeclaringType.FullName + "." + caller.Name + "] " + message);
            if (LogManager.Enabled)
            {
                LogManager.Instance.Error(ex);
            }
            throw ex;
        }

        /// <summary>
        /// Tabela do objeto ou do Type (null se não anotado). Sem esquema, o esquema é "".
        /// </summary>
        public static TableAttribute GetTable(object obj)
        {
            TableAttribute table = (obj as Type ?? obj.GetType()).GetCustomAttribute<TableAttribute>(true);
            if (table != null && table.Schema == null)
            {
                table.Schema = "";
            }
            return table;
        }

        /// <summary>
        /// Domínio de uma classe Dm* (null se não anotada). Sem nome, o domínio leva o nome da classe.
        /// </summary>
        public static Domain GetDomain(Type domainClass)
        {
            Domain domain = domainClass.GetCustomAttribute<Domain>(true);
            if (domain != null)
            {
                domain.Name = domain.Name ?? domainClass.Name;
                domain.Schema = domain.Schema ?? "";
            }
            return domain;
        }

        public static string GetSchema(Type databaseObject)
        {
            TableAttribute table = GetTable(databaseObject);
            if (table != null)
            {
                return table.Schema;
            }
            Domain domain = GetDomain(databaseObject);
            return domain != null ? domain.Schema : null;
        }

        public static DataTable ExecuteDataTable(string sql, IConnection connection)
        {
            return connection.GetConn().ExecuteDataTable(sql);
        }

        public static Type GetMemberType(MemberInfo member)
        {
            return Functions.Reflection.GetMemberType(member);
        }

        /// <summary>
        /// Anotação E do membro, com PropertyName, PropertyType e PropertyInfo preenchidos, ou null.
        /// Um Field recebe a FieldView do mesmo membro, uma FieldView o Field, e um FieldDetail a
        /// tabela many-to-many e os campos de relacionamento.
        /// </summary>
        public static E GetField<E>(MemberInfo member) where E : Attribute, IBaseFieldAttribute
        {
            E attr = Fill(member.GetCustomAttribute<E>(), member);
            if (attr is Field)
            {
                (attr as Field).View = Fill(member.GetCustomAttribute<FieldView>(), member);
            }
            else if (attr is FieldView)
            {
                (attr as FieldView).Field = Fill(member.GetCustomAttribute<Field>(), member);
            }
            else if (attr is FieldDetail)
            {
                (attr as FieldDetail).ManyToManyTable = member.GetCustomAttribute<ManyToManyTable>();
                (attr as FieldDetail).ManyFields = member.GetCustomAttributes<RelationField>().ToList();
            }
            return attr;
        }

        private static E Fill<E>(E attr, MemberInfo member) where E : class, IBaseFieldAttribute
        {
            if (attr != null)
            {
                attr.PropertyName = member.Name;
                attr.PropertyType = GetMemberType(member);
                attr.PropertyInfo = member;
            }
            return attr;
        }

        /// <summary>
        /// Anotações E dos membros do tipo; o filtro recebe valor null.
        /// </summary>
        public static List<E> GetFields<E>(Type type, FilterField<E> filter) where E : Attribute, IBaseFieldAttribute
        {
            List<E> result = new List<E>();
            foreach (MemberInfo member in Functions.Reflection.GetFieldsAndPropertiesInfo(type))
            {
                E attr = GetField<E>(member);
                if (attr != null && (filter == null || filter(attr, null)))
                {
                    result.Add(attr);
                }
            }
            return result;
        }

        /// <summary>
        /// Anotações E do objeto com o valor atual de cada membro; null se obj for null ou se
        /// nenhum membro tiver a anotação.
        /// </summary>
        public static Dictionary<E, object> GetFields<E>(object obj, FilterField<E> filter = null) where E : Attribute, IBaseFieldAttribute
        {
            if (obj == null)
            {
                return null;
            }
            Dictionary<E, object> result = new Dictionary<E, object>();
            foreach (MemberInfo member in Functions.Reflection.GetFieldsAndPropertiesInfo(obj.GetType()))
            {
                E attr = GetField<E>(member);
                if (attr != null)
                {
                    object value = Functions.Reflection.GetMemberValue(obj, member);
                    if (filter == null || filter(attr, value))
                    {
                        result.Add(attr, value);
                    }
                }
            }
            return result.Count > 0 ? result : null;
        }

        /// <summary>
        /// Campos e valores como são gravados: um objeto mapeado dá a sua chave, um enum o seu
        /// EnumAttribute.Value, o domínio aplica o seu interceptador GetPersistValue e depois os
        /// valores default. O filtro vê o resultado. Null se obj for null.
        /// </summary>
        public static Dictionary<Field, object> GetFieldsToPersist(object obj, DefaultValues defaults, FilterField<Field> filter)
        {
            if (obj == null)
            {
                return null;
            }
            Dictionary<Field, object> result = new Dictionary<Field, object>();
            foreach (KeyValuePair<Field, object> pair in GetFields<Field>(obj) ?? result)
            {
                KeyValuePair<Field, object> item = new KeyValuePair<Field, object>(pair.Key, GetPersistValue(pair.Key, pair.Value));
                if (defaults != null)
                {
                    defaults.ConfigureField(ref item);
                }
                if (filter == null || filter(item.Key, item.Value))
                {
                    result.Add(item.Key, item.Value);
                }
            }
            return result;
        }

        private static object GetPersistValue(Field field, object value)
        {
            if (value is Enum)
            {
                value = ((Enum)value).GetPersistValue();
            }
            else if (value != null && GetTable(value) != null)
            {
                Field key = GetReferenceKey(value.GetType(), field);
                value = key == null ? null : GetPersistValue(key, Functions.Reflection.GetMemberValue(value, key.PropertyInfo));
            }
            if (field.Domain != null)
            {
                foreach (MethodInfo mi in field.Domain.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    DomainInterceptValue attrMethod = mi.GetCustomAttribute<DomainInterceptValue>();
                    if (attrMethod != null && attrMethod.Type == DomainInterceptValueType.GetPersistValue)
                    {
                        return mi.Invoke(null, new object[] { value });
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Campo do tipo referenciado que guarda a chave: o de nome ReferenceField (ou o nome do
        /// próprio campo), senão a primeira chave primária.
        /// </summary>
        private static Field GetReferenceKey(Type type, Field field)
        {
            string name = field.ReferenceField ?? field.Name;
            List<Field> keys = GetFields<Field>(type, (f, v) => name.Equals(f.Name));
            if (keys.Count == 0)
            {
                keys = GetFields<Field>(type, (f, v) => f.IsPK);
            }
            return keys.Count > 0 ? keys[0] : null;
        }

        /// <summary>
        /// Atribui o valor convertido para o tipo do membro: DBNull e null dão o default do tipo,
        /// números de outra largura, textos e datas passam por Convert.
        /// </summary>
        public static void SetValue(object target, MemberInfo member, object value)
        {
            Type type = GetMemberType(member);
            Type baseType = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value == DBNull.Value)
            {
                value = type == baseType && type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            else if (!type.IsInstanceOfType(value))
            {
                value = Convert.ChangeType(value, baseType, CultureInfo.InvariantCulture);
            }

            if (member is PropertyInfo)
            {
                ((PropertyInfo)member).SetValue(target, value, null);
            }
            else
            {
                ((FieldInfo)member).SetValue(target, value);
            }
        }

        /// <summary>
        /// Valor gravado de volta ao membro do enum: o de EnumAttribute.Value igual, senão o número.
        /// </summary>
        public static void SetObjectValueFieldEnum(object obj, Field attr, object value, Type enumType)
        {
            Type type = Nullable.GetUnderlyingType(enumType) ?? enumType;
            object enumValue = null;
            if (value != null && value != DBNull.Value)
            {
                foreach (KeyValuePair<Enum, EnumAttribute> pair in EnumHelper.ToList(type))
                {
                    if (enumValue == null && pair.Value != null && pair.Value.Value != null && pair.Value.Value.ToString().Equals(value.ToString()))
                    {
                        enumValue = pair.Key;
                    }
                }
                if (enumValue == null)
                {
                    enumValue = Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
            }
            attr.SetValue(enumValue, obj);
        }

        /// <summary>
        /// Campo de tipo classe: recebe o objeto mestre quando ele é desse tipo, senão uma nova
        /// instância com a chave lida.
        /// </summary>
        public static void SetObjectValueFieldClass(object obj, Field attr, object value, Type memberType, IConnection connection, object ownerObj)
        {
            object reference = ownerObj;
            if (reference == null || !memberType.IsInstanceOfType(reference))
            {
                reference = Activator.CreateInstance(memberType);
                Field key = GetReferenceKey(memberType, attr);
                if (key != null)
                {
                    key.SetValue(value, reference);
                }
            }
            attr.SetValue(reference, obj);
        }
    }
}
