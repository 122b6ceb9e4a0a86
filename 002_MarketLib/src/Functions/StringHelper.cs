using System;
using System.Collections.Generic;

namespace Market.Lib.Functions
{
    /// <summary>
    /// Funções auxiliares de string
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Null ou vazia (com trim, também só com espaços)
        /// </summary>
        public static bool IsEmpty(this string s, bool trim = false)
        {
            return s == null || (trim ? s.Trim() : s).Length == 0;
        }

        /// <summary>
        /// Compara sem diferenciar maiúsculas/minúsculas; com trim, ignora espaços nas pontas
        /// </summary>
        public static bool EqualsIgnoreCase(this string a, string b, bool trim)
        {
            if (trim)
            {
                a = a == null ? null : a.Trim();
                b = b == null ? null : b.Trim();
            }
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Centraliza o texto numa largura total
        /// </summary>
        public static string PadBoth(string s, int totalWidth)
        {
            int left = (totalWidth - s.Length) / 2 + s.Length;
            return s.PadLeft(left).PadRight(totalWidth);
        }

        /// <summary>
        /// Divide pela string separadora
        /// </summary>
        public static List<string> Split(this string s, string separator)
        {
            return new List<string>(s.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
