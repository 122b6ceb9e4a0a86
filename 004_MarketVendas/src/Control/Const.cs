/*
 * Holds the protocol constants shared between this server and the mobile client, plus a static
 * snapshot of version data read from the back-office database. Each command has a text keyword and
 * a block of reply codes, numbered by hundreds per command. For example, generation uses the 400
 * block for start, status, progress, done, error and final. GestorInfo.Load fills its static
 * properties with one query. ServidorCompativelComGestor compares those values with
 * GESTOR_VERSAO_SCRIPT_MINIMO and VERSION_CODE to decide whether this server may run against that
 * database. The GestorInfo state is process-wide and not tied to any user.
 */
using Market.Lib.Functions;

namespace Market.Vendas.Control {
    public static class Const
    {
        /// <summary>
        /// Compared in ServidorCompativelComGestor against the minimum server version read from the
        /// database. Being const, its value is compiled into any assembly that references it.
        /// </summary>
        public const int VERSION_CODE = 63;
        /// <summary>
        /// Not const because the static constructor replaces this placeholder with
        /// Util.GetCurrentAppVersion(3) before the field is first read.
        /// </summary>
        public static string VERSION_NAME = "x.x.x";

        /// <summary>
        /// Lowest nr_versao_banco, the maximum in sistema.tb_sys_controle_versao, that this server
        /// accepts. Anything lower makes ServidorCompativelComGestor return false.
        /// </summary>
        public const int GESTOR_VERSAO_SCRIPT_MINIMO = 6196;

        public const string POSTGRES_APP_NAME = "Market Vendas Server";

        public const string CMD_MOVEL_INFO = "movel_info";
        public const string CMD_CODE_MOVEL_INFO_FINAL = "190";

        public const string CMD_FTP_CONFIG = "ftp_config";
        public const string CMD_CODE_FTP_CONFIG_INICIO = "200";
        public const string CMD_CODE_FTP_CONFIG_ADDRESS = "201";
        public const string CMD_CODE_FTP_CONFIG_PORT = "202";
        public const string CMD_CODE_FTP_CONFIG_USER_NAME = "203";
        public const string CMD_CODE_FTP_CONFIG_PASSWORD = "204";
        public const string CMD_CODE_FTP_CONFIG_ROOT_FOLDER = "205";
        public const string CMD_CODE_FTP_CONFIG_ERROR = "230";
        public const string CMD_CODE_FTP_CONFIG_FINAL = "290";

        public const string CMD_FAT = "fat"; //FAT => fatura pedido
        public const string CMD_CODE_FAT_INICIO = "300";
        public const string CMD_CODE_FAT_STATUS = "310";
        public const string CMD_CODE_FAT_PEDIDO_GRAVADO = "320";
        public const string CMD_CODE_FAT_PEDIDO_FINALIZADO_MOVEL = "321";
        public const string CMD_CODE_FAT_PEDIDO_FINALIZADO_SERVIDOR = "329";
        public const string CMD_CODE_FAT_PEDIDO_ERROR = "330";
        public const string CMD_CODE_FAT_FINAL = "390";

        /// <summary>
        /// MobileDataBase.CreateDataBase reports through the GERAR codes: STATUS before each table,
        /// PROGRESSO for percentages and a closing "OK", and CONCLUIDO once all tables are written.
        /// </summary>
        public const string CMD_GERAR = "gerar";
        public const string CMD_GERAR_PARAM_PROGRESSO = "progresso";
        public const string CMD_GERAR_PARAM_ZIP = "zip";
        public const string CMD_CODE_GERAR_INICIO = "400";
        public const string CMD_CODE_GERAR_STATUS = "410";
        public const string CMD_CODE_GERAR_PROGRESSO = "411";
        public const string CMD_CODE_GERAR_CONCLUIDO = "420";
        public const string CMD_CODE_GERAR_ERROR = "430";        
        public const string CMD_CODE_GERAR_FINAL = "490";

        public const string CMD_CLIENTE_PRE = "cliente_pre";
        public const string CMD_CODE_CLIENTE_PRE_INICIO = "500";        
        public const string CMD_CODE_CLIENTE_PRE_STATUS = "520";        
        public const string CMD_CODE_CLIENTE_PRE_GRAVADO = "550";        
        public const string CMD_CODE_CLIENTE_PRE_ERROR = "580";        
        public const string CMD_CODE_CLIENTE_PRE_FINAL = "590";

        public const string CMD_UPDATE = "update";

        public const string CMD_ROTA_DIA = "rota_dia";
        public const string CMD_CODE_ROTA_DIA_INICIO = "600";
        public const string CMD_CODE_ROTA_DIA_GRAVADO = "650";
        public const string CMD_CODE_ROTA_DIA_FINAL = "690";

        public const string CMD_USER = "user";
        public const string CMD_PASS = "pass";
        public const string CMD_CODE_INVALID_LOGIN = "1100";
        public const string CMD_CODE_LOGIN_OK = "1101";
        public const string CMD_CODE_STATUS = "1000";
        public const string CMD_CODE_ERROR = "1500";
        public const string CMD_CODE_ERROR_SALDO_INSUFICIENTE = "1501";
        public const string CMD_CODE_OK = "5000";

        public const string CMD_RELATORIO_VENDEDOR = "relatorio_vendedor";
        public const string CMD_RELATORIO_CLIENTE_HISTORICO = "relatorio_cliente_historico";

        /// <summary>
        /// Both report commands above share this 700 block for their replies.
        /// </summary>
        public const string CMD_RELATORIO_DADOS = "700";
        public const string CMD_RELATORIO_ERROR = "780";
        public const string CMD_RELATORIO_FINAL = "790";

        static Const() {
            VERSION_NAME = Util.GetCurrentAppVersion(3);
        }
    }

    public static class GestorInfo
    {
        /// <summary>
        /// Runs Clear so the version fields start at zero and false before the first Load.
        /// </summary>
        static GestorInfo() {
            Clear();
        }

        public static int Nr_versao_banco { get; set; }
        public static bool Is_base_manutencao { get; set; }

        public static int Nr_versao_servidor_minimo { get; set; }
        public static string Nm_versao_servidor_minimo { get; set; }

        /// <summary>
        /// Zeroed values make ServidorCompativelComGestor fail, because 0 is below
        /// GESTOR_VERSAO_SCRIPT_MINIMO.
        /// </summary>
        public static void Clear() {
            Nr_versao_banco = 0;
            Is_base_manutencao = false;
            Nr_versao_servidor_minimo = 0;
        }

        /// <summary>
        /// Clears first, so a query that returns no row leaves zeros and the compatibility check
        /// fails. Returns true only when a row was read. A query exception propagates after the
        /// finally closes the connection, and the cleared values stay in place.
        /// </summary>
        public static bool Load() {
            Clear();
            using (var conn = Manager.GetGestorConnectionNpgsql("")) {
                try {
                    using (var cmd = Manager.GetGestorCommand(conn)) {
                        // Returns one row: the highest applied script version, and a flag that is
                        // true only when frente.fn_checar_base_manutencao returns a non-empty
                        // string, because nullif turns '' into null. It also returns the minimum
                        // server version number and name from the view.
                        string sql = @" select
	                                        (
                                                select
	                                                max(nr_versao_banco)
	                                            from sistema.tb_sys_controle_versao
                                            ) as nr_versao_banco,
                                            nullif(frente.fn_checar_base_manutencao(), '') is not null as is_base_manutencao,
                                            (select nr_versao from externo.vw_versao_minima_servidor_android) as nr_versao_servidor_minimo,
                                            (select nm_versao from externo.vw_versao_minima_servidor_android) as nm_versao_servidor_minimo";

                        cmd.CommandText = sql;
                        var dr = cmd.ExecuteReader();
                        if (dr.Read()) {
                            Nr_versao_banco = DataReaderHelper.GetInt(dr, "nr_versao_banco", true);
                            Is_base_manutencao = DataReaderHelper.GetBoolean(dr, "is_base_manutencao", true);
                            Nr_versao_servidor_minimo = DataReaderHelper.GetInt(dr, "nr_versao_servidor_minimo", true);
                            Nm_versao_servidor_minimo = DataReaderHelper.GetString(dr, "nm_versao_servidor_minimo");
                            dr.Close();
                            return true;
                        } else {
                            dr.Close();
                        }

                    }
                } finally {
                    conn.Close();
                }
            }
            return false;
        }

        /// <summary>
        /// With refreshGestorInfo false it uses whatever the last Load left. Load's return value is
        /// ignored, so a failed load shows up only as an incompatible result.
        /// </summary>
        public static bool ServidorCompativelComGestor(bool refreshGestorInfo) {
            if (refreshGestorInfo) {
                Load();
            }

            // Both conditions must hold. With nr_versao_banco 6200 and a minimum server version of
            // 60, 6200 >= 6196 and 63 >= 60 give true. A minimum of 64 gives false.
            return Nr_versao_banco >= Const.GESTOR_VERSAO_SCRIPT_MINIMO
            && Const.VERSION_CODE >= Nr_versao_servidor_minimo
            ;
        }
    }
}
