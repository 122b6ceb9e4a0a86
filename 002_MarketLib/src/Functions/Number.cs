namespace Market.Lib.Functions
{
    /// <summary>
    /// Funções numéricas
    /// </summary>
    public static class Number
    {
        /// <summary>
        /// Converte para int; se não for possível retorna o default
        /// </summary>
        public static int TryStrToInt(string s, int def)
        {
            int result;
            return int.TryParse(s, out result) ? result : def;
        }

        /// <summary>
        /// Indica se o texto é um número inteiro
        /// </summary>
        public static bool IsNumber(string s)
        {
            int result;
            return int.TryParse(s, out result);
        }
    }
}
