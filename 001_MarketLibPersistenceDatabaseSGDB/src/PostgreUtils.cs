using System;
using Npgsql;

namespace Market.Lib.Functions
{
    public static class PostgreUtils
    {
        /// <summary>
        /// Compara a versão do servidor com version ("9", "9.6"): com onlyGivenParts só as partes
        /// informadas (9 casa com 9.6.1), senão a versão inteira.
        /// </summary>
        public static bool IsServerVersion(NpgsqlConnection conn, string version, bool onlyGivenParts)
        {
            string[] given = version.Split('.');
            string[] server = conn.PostgreSqlVersion.ToString().Split('.');
            if (!onlyGivenParts && given.Length != server.Length)
            {
                return false;
            }
            for (int i = 0; i < given.Length; i++)
            {
                if (i >= server.Length || Convert.ToInt32(given[i]) != Convert.ToInt32(server[i]))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
