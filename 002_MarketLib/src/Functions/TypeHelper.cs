using System;

namespace Market.Lib.Functions
{
    public static class TypeHelper
    {
        /// <summary>
        /// Indica se o tipo é, ou herda de, baseType. Tipos genéricos são comparados pela definição
        /// genérica (List&lt;Object&gt; casa com qualquer List&lt;T&gt;).
        /// </summary>
        public static bool ExtendsOf(this Type type, Type baseType)
        {
            Type baseDefinition = baseType.IsGenericType ? baseType.GetGenericTypeDefinition() : baseType;
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t == baseType || (t.IsGenericType && t.GetGenericTypeDefinition() == baseDefinition))
                    return true;
            }
            return false;
        }
    }
}
