namespace Market.Lib.Persistence.Database.Engine
{
    using Market.Lib.Functions;
    using Market.Lib.Persistence.Database.Map;
    using Market.Lib.Persistence.Log;
    using Market.Lib.Persistence.Database.SGDB;

    #region Classes auxiliares para o DatabasePersist

    /// <summary>
    /// Options for persistence. A null PersistParams falls back to the connection's own
    /// PersistParams.
    /// </summary>
    public class PersistParams
    {
        /// <summary>
        /// Indica se as operações do banco de dados devem considerar ou não os detalhes das tabelas, ou seja, todos
        /// os campos de um relacionamento/associação também serão consideradas no processo.
        /// Sendo false, considera todos os detalhes na operações do banco (o default), do contrário, 'IgnoreDetails = true'
        /// somente as associações diretas da tabela são consideradas na execução da operação.
        /// </summary>
        public bool IgnoreDetails { get; set; }

        public PersistParams()
        {
            IgnoreDetails = false;
        }
    }

    public static class PersistParamsHelper
    {
        /// <summary>
        /// Order of resolution is the explicit pars, then the connection's PersistParams, then
        /// false.
        /// </summary>
        public static bool GetIgnoreDetails(this PersistParams pars, IConnection connection)
        {
            if (pars == null)
            {
                // connection is dereferenced whenever pars is null.
                pars = connection.GetConn() == null ? null : connection.GetConn().PersistParams;
            }
            return pars == null ? false : pars.IgnoreDetails;
        }
    }

    #endregion

}
