using System.Collections.Generic;

namespace Market.Lib.Functions
{
    /// <summary>
    /// Funções auxiliares de listas
    /// </summary>
    public static class ListHelper
    {
        /// <summary>
        /// Null ou sem itens
        /// </summary>
        public static bool IsEmpty<T>(this List<T> list)
        {
            return list == null || list.Count == 0;
        }

        public static bool Exists(List<string> list, string value)
        {
            return list != null && list.Contains(value);
        }
    }
}
