using System.Collections.Generic;

namespace Market.Lib.Functions
{
    /// <summary>
    /// Funções auxiliares de dicionários
    /// </summary>
    public static class DictionaryHelper
    {
        /// <summary>
        /// Null ou sem itens
        /// </summary>
        public static bool IsEmpty<TKey, TValue>(Dictionary<TKey, TValue> dictionary)
        {
            return dictionary == null || dictionary.Count == 0;
        }

        /// <summary>
        /// Valor da chave, ou null quando não existe
        /// </summary>
        public static object Find(this Dictionary<string, object> dictionary, string key)
        {
            object value;
            return dictionary.TryGetValue(key, out value) ? value : null;
        }
    }
}
