namespace Market.Lib
{
    /// <summary>
    /// Parâmetros de configuração da biblioteca
    /// </summary>
    public static class MarketLibraryParams
    {
        /// <summary>
        /// Valida campo descrição obrigatório na adição de uma nova entidade no módulo CRUD
        /// </summary>
        public static bool ValidateFieldDescriptionRequired { get; set; }

        /// <summary>
        /// The static constructor runs once before first use, so the flag is off until a caller
        /// sets it.
        /// </summary>
        static MarketLibraryParams()
        {
            ValidateFieldDescriptionRequired = false;
        }
    }
}
