using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Market.Lib.Functions
{
    /// <summary>
    /// Funções de reflexão usadas pelo mapeamento
    /// </summary>
    public static class Reflection
    {
        private const BindingFlags InstanceFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Executa um método do objeto pelo nome
        /// </summary>
        public static object ExecuteMemberMethod(object obj, string method, params object[] args)
        {
            return obj.GetType().InvokeMember(method, BindingFlags.InvokeMethod | InstanceFlags, null, obj, args);
        }

        /// <summary>
        /// Campos e/ou propriedades de instância (públicos e não públicos) do objeto, ou do tipo quando obj é um Type
        /// </summary>
        public static IEnumerable<MemberInfo> GetFieldsAndPropertiesInfo(object obj, bool fields = true, bool properties = true)
        {
            Type type = obj as Type ?? obj.GetType();
            List<MemberInfo> result = new List<MemberInfo>();
            if (fields)
                result.AddRange(type.GetFields(InstanceFlags));
            if (properties)
                result.AddRange(type.GetProperties(InstanceFlags));
            return result;
        }

        public static Type GetMemberType(MemberInfo member)
        {
            if (member is FieldInfo)
                return ((FieldInfo)member).FieldType;
            if (member is PropertyInfo)
                return ((PropertyInfo)member).PropertyType;
            return null;
        }

        public static object GetMemberValue(object obj, MemberInfo member)
        {
            if (member is FieldInfo)
                return ((FieldInfo)member).GetValue(obj);
            if (member is PropertyInfo)
                return ((PropertyInfo)member).GetValue(obj, null);
            return null;
        }

        /// <summary>
        /// Enum ou Nullable de enum
        /// </summary>
        public static bool IsEnum(Type type)
        {
            return (Nullable.GetUnderlyingType(type) ?? type).IsEnum;
        }

        /// <summary>
        /// Tipos gravados diretamente: primitivos, string, decimal, datas, Guid, byte[] e object (também Nullable)
        /// </summary>
        public static bool IsPrimitiveType(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(byte[]) || type == typeof(object);
        }

        public static List<Enum> GetEnumValues(Type enumType)
        {
            return Enum.GetValues(enumType).Cast<Enum>().ToList();
        }
    }
}
