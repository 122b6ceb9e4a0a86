/*
 * Keeps the sales parameters read from the Gestor database in static properties shared by the
 * whole process. The static constructor calls Clear, so defaults hold before any Load. Load calls
 * Clear again and then reads the first row of the query that SQLProvider builds for the given
 * user. Integer codes become enum values with a fallback for NULL or unknown codes, and the
 * discount, day and interest values are raised to zero when negative. Because the state is static,
 * a Load for one user replaces the values every reader sees.
 */
using Market.Lib.Functions;
using Market.Vendas.Control;
using Npgsql;
using System;
using Market.Vendas.Model.Entity;
namespace Market.Vendas.Model.Gestor {
    public static class ParametroMovel {
        /// <summary>
        /// Mapped from integer codes in Load; NULL and unknown codes become SomenteAVista.
        /// </summary>
        public static TipoVendaClienteBloqueado Tp_venda_cliente_bloqueado { get; set; }
        public static float Pr_desconto_maximo { get; set; }
        public static int Nr_dias_historico_pedidos { get; set; }
        /// <summary>
        /// Mapped from integer codes in Load; NULL and codes other than 0 or 1 become
        /// RetornarParaDispositivo.
        /// </summary>
        public static AcaoFaturarPedidoSemSaldo Tp_acao_faturar_pedido_sem_saldo { get; set; }
        public static Boolean Is_permitir_alterar_preco_venda { get; set; }
        public static Boolean Is_permitir_devolucao { get; set; }
        public static Boolean Is_permitir_bonificacao { get; set; }
        public static Boolean Is_permitir_vender_sem_saldo { get; set; }
        public static Boolean Is_desabilitar_pre_cadastro { get; set; }
        public static Boolean Is_enviar_produtos_sem_saldo { get; set; }
        public static Boolean Is_habilitar_saldo_flex { get; set; }
        public static Boolean Is_transferir_saldo_flex_negativo_prox_mes { get; set; }
        public static Boolean Is_transferir_saldo_flex_positivo_prox_mes { get; set; }
        public static Boolean Is_verificar_limite_venda_a_vista { get; set; }
        public static Boolean Is_bloquear_cliente_sem_limite { get; set; }
        public static Boolean Is_pauta_por_cliente { get; set; }
        public static Boolean Is_validar_plano_pgto_e_preco_acrescimo { get; set; }
        public static Boolean Is_permitir_vender_unitario_fracionado { get; set; }
        public static Boolean Is_todos_precos_lucro_real { get; set; }
        public static Boolean Is_permitir_alterar_preco_panfleto { get; set; }
        public static float Tx_Juros { get; set; }
        /// <summary>
        /// Runs Clear before the class is first used, so the properties never start from bare type
        /// defaults.
        /// </summary>
        static ParametroMovel () {
            Clear();
        }
        /// <summary>
        /// Defaults are mostly false or zero; only the plan-and-surcharge check and the flyer price
        /// change flag start as true.
        /// </summary>
        public static void Clear() {
            Tp_venda_cliente_bloqueado = TipoVendaClienteBloqueado.SomenteAVista;
            Pr_desconto_maximo = 0;
            Nr_dias_historico_pedidos = 0;
            Tp_acao_faturar_pedido_sem_saldo = AcaoFaturarPedidoSemSaldo.RetornarParaDispositivo;
            Is_permitir_alterar_preco_venda = false;
            Is_permitir_devolucao = false;
            Is_permitir_bonificacao = false;
            Is_permitir_vender_sem_saldo = false;
            Is_desabilitar_pre_cadastro = false;
            Is_enviar_produtos_sem_saldo = false;
            Is_habilitar_saldo_flex = false;
            Is_transferir_saldo_flex_negativo_prox_mes = false;
            Is_transferir_saldo_flex_positivo_prox_mes = false;
            Is_verificar_limite_venda_a_vista = false;
            Is_bloquear_cliente_sem_limite = false;
            Is_pauta_por_cliente = false;
            Is_validar_plano_pgto_e_preco_acrescimo = true;
            Is_permitir_vender_unitario_fracionado = false;
            Is_todos_precos_lucro_real = false;
            Is_permitir_alterar_preco_panfleto = true;
            Tx_Juros = 0;
        }

        public static void Load (Usuario usuario) {
            // Resetting first means a query with no row leaves the defaults in place and not the
            // previous user's values.
            Clear();
            using (NpgsqlConnection conn = Manager.GetGestorConnectionNpgsql("")) {
                try {
                    using (NpgsqlCommand cmd = Manager.GetGestorCommand(conn)) {
                        // The query text depends on the user, so different users can receive
                        // different parameter rows.
                        cmd.CommandText = SQLProvider.GetSelectStatement(MobileTable.Parametro, usuario);
                        NpgsqlDataReader reader = cmd.ExecuteReader();
                        // Only the first row counts; when there is none, every property keeps the
                        // value Clear gave it.
                        if (reader.Read()) {
                            if (DataReaderHelper.IsDBNull(reader, "tp_venda_cliente_bloqueado")) {
                                Tp_venda_cliente_bloqueado = TipoVendaClienteBloqueado.SomenteAVista;
                            } else {
                                // Code 0 gives Desabilitado, 1 gives SomenteAVista, 2 gives
                                // Normal, and any other value such as 5 falls back to
                                // SomenteAVista.
                                switch (DataReaderHelper.GetInt(reader, "tp_venda_cliente_bloqueado")) {
                                    case 0:
                                        Tp_venda_cliente_bloqueado = TipoVendaClienteBloqueado.Desabilitado;
                                        break;
                                    case 1:
                                        Tp_venda_cliente_bloqueado = TipoVendaClienteBloqueado.SomenteAVista;
                                        break;
                                    case 2:
                                        Tp_venda_cliente_bloqueado = TipoVendaClienteBloqueado.Normal;
                                        break;
                                    default:
                                        Tp_venda_cliente_bloqueado = TipoVendaClienteBloqueado.SomenteAVista;
                                        break;
                                }
                            }
                            // No upper limit is applied; a stored -5 becomes 0 while 150 is kept
                            // as it is.
                            Pr_desconto_maximo = DataReaderHelper.GetFloat(reader, "pr_desconto_maximo");
                            if (Pr_desconto_maximo < 0) {
                                Pr_desconto_maximo = 0;
                            }
                            // Negative day counts become 0; positive values are kept.
                            Nr_dias_historico_pedidos = DataReaderHelper.GetInt(reader, "nr_dias_historico_pedidos");
                            if (Nr_dias_historico_pedidos < 0) {
                                Nr_dias_historico_pedidos = 0;
                            }
                            if (DataReaderHelper.IsDBNull(reader, "tp_acao_faturar_pedido_sem_saldo")) {
                                Tp_acao_faturar_pedido_sem_saldo = AcaoFaturarPedidoSemSaldo.RetornarParaDispositivo;
                            } else {
                                // Code 0 gives PermitirSaldoNegativo and 1 gives
                                // FaturarSaldoRestante; any other value, such as 2, gives
                                // RetornarParaDispositivo.
                                switch (DataReaderHelper.GetInt(reader, "tp_acao_faturar_pedido_sem_saldo")) {
                                    case 0:
                                        Tp_acao_faturar_pedido_sem_saldo = AcaoFaturarPedidoSemSaldo.PermitirSaldoNegativo;
                                        break;
                                    case 1:
                                        Tp_acao_faturar_pedido_sem_saldo = AcaoFaturarPedidoSemSaldo.FaturarSaldoRestante;
                                        break;
                                    default:
                                        Tp_acao_faturar_pedido_sem_saldo = AcaoFaturarPedidoSemSaldo.RetornarParaDispositivo;
                                        break;
                                }
                            }
                            // The boolean columns are copied directly, with no NULL check in this
                            // method.
                            Is_permitir_alterar_preco_venda = DataReaderHelper.GetBoolean(reader, "is_permitir_alterar_preco_venda");
                            Is_permitir_devolucao = DataReaderHelper.GetBoolean(reader, "is_permitir_devolucao");
                            Is_permitir_bonificacao = DataReaderHelper.GetBoolean(reader, "is_permitir_bonificacao");
                            Is_permitir_vender_sem_saldo = DataReaderHelper.GetBoolean(reader, "is_permitir_vender_sem_saldo");
                            Is_desabilitar_pre_cadastro = DataReaderHelper.GetBoolean(reader, "is_desabilitar_pre_cadastro");
                            Is_enviar_produtos_sem_saldo = DataReaderHelper.GetBoolean(reader, "is_enviar_produtos_sem_saldo");
                            Is_habilitar_saldo_flex = DataReaderHelper.GetBoolean(reader, "is_habilitar_saldo_flex");
                            Is_transferir_saldo_flex_negativo_prox_mes = DataReaderHelper.GetBoolean(reader, "is_transferir_saldo_flex_negativo_prox_mes");
                            Is_transferir_saldo_flex_positivo_prox_mes = DataReaderHelper.GetBoolean(reader, "is_transferir_saldo_flex_positivo_prox_mes");
                            Is_verificar_limite_venda_a_vista = DataReaderHelper.GetBoolean(reader, "is_verificar_limite_venda_a_vista");
                            Is_bloquear_cliente_sem_limite = DataReaderHelper.GetBoolean(reader, "is_bloquear_cliente_sem_limite");
                            Is_pauta_por_cliente = DataReaderHelper.GetBoolean(reader, "is_pauta_por_cliente");
                            Is_validar_plano_pgto_e_preco_acrescimo = DataReaderHelper.GetBoolean(reader, "is_validar_plano_pgto_e_preco_acrescimo");
                            Is_permitir_vender_unitario_fracionado = DataReaderHelper.GetBoolean(reader, "is_permitir_vender_unitario_fracionado");
                            Is_todos_precos_lucro_real = DataReaderHelper.GetBoolean(reader, "is_todos_precos_lucro_real");
                            Is_permitir_alterar_preco_panfleto = DataReaderHelper.GetBoolean(reader, "is_permitir_alterar_preco_panfleto");
                            // Interest below zero becomes 0; there is no upper limit.
                            Tx_Juros = DataReaderHelper.GetFloat(reader, "tx_juros");
                            if(Tx_Juros < 0) {
                                Tx_Juros = 0;
                            }
                        }
                    }
                } finally {
                    // Closes the connection even when reading throws.
                    conn.Close();
                }
            }
        }
    }
}
