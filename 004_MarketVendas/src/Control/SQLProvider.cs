/*
 * Defines the local table layout for each MobileTable and the server queries that fill those
 * tables. The static constructor records each table's ordered column list. GetCreateStatements and
 * GetInsertStatement turn that list into create table text and parameterized insert text.
 * GetSelectStatement picks the query for a table, shaped by the user's flags and by
 * ParametroMovel, and that query's column aliases must equal the recorded column names.
 * SetParameters then copies one fetched DataRow into SQLite insert parameters by name, shrinking
 * and re-encoding product photos as JPEG on the way.
 */
using Market.Lib.Functions;
using Market.Vendas.Model.Entity;
using Market.Vendas.Model.Gestor;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows.Forms;

namespace Market.Vendas.Control
{
  /// <summary>
  /// All members are static. tableStruct is filled once in the static constructor and is only read
  /// after that, so every method here sees the same column lists.
  /// </summary>
  public static class SQLProvider
  {
    /// <summary>
    /// Maps each table to its columns in creation order. Each FieldInfo receives a column name, a
    /// DbType, a size and a boolean fourth argument. Create and insert statements list columns in
    /// this order, while SetParameters looks values up by name.
    /// </summary>
    private static Dictionary<MobileTable, List<FieldInfo>> tableStruct;

    /// <summary>
    /// Runs once, before the class is first used. Text columns pass a length as size, such as 60,
    /// and most other columns pass 0. Any MobileTable value without an entry here makes
    /// GetCreateStatements, GetInsertStatement and SetParameters throw KeyNotFoundException. A
    /// table added here but not to GetSelectStatement is still created locally, but it gets no
    /// query.
    /// </summary>
    static SQLProvider()
    {
      tableStruct = new Dictionary<MobileTable, List<FieldInfo>>();
      tableStruct.Clear();

      // Cliente columns. Each name must equal an alias returned by GetSelectCliente, because
      // SetParameters reads the row by column name, not by position.
      List<FieldInfo> fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("cd_cliente", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("cd_base_vendedor", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("tp_destinatario", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("nm_cliente", DbType.String, 60, true));
      fields.Add(new FieldInfo("nm_fantasia", DbType.String, 60, false));
      fields.Add(new FieldInfo("nr_cpf_cnpj", DbType.String, 15, false));
      fields.Add(new FieldInfo("nm_cidade", DbType.String, 60, false));
      fields.Add(new FieldInfo("nm_bairro", DbType.String, 60, false));
      fields.Add(new FieldInfo("cd_uf", DbType.String, 2, false));
      fields.Add(new FieldInfo("nm_logradouro", DbType.String, 60, false));
      fields.Add(new FieldInfo("ds_complemento", DbType.String, 60, false));
      fields.Add(new FieldInfo("nr_fone", DbType.String, 20, false));
      fields.Add(new FieldInfo("is_bloqueado", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("ds_bloqueio", DbType.String, 50, false));
      fields.Add(new FieldInfo("is_simples_nacional", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("vl_limite", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_limite_disponivel", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_pedido_faturado_pendente", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("cd_pauta", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("is_cliente_vip", DbType.Boolean, 1, false));
      tableStruct.Add(MobileTable.Cliente, fields);

      // Links between clients and payment plans, one row per link, as returned by
      // GetClientePlanoPgto.
      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("cd_cliente", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("cd_plano_pgto", DbType.Int32, 0, true));
      tableStruct.Add(MobileTable.ClientePlanoPgto, fields);

      // Produto holds one row per pauta and product, which is why cd_pauta is stored next to
      // nr_produto. tp_promocao fits the single 'S' or 'N' character produced by GetSelectProduto.
      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("cd_pauta", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("nr_produto", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("nm_produto", DbType.String, 60, true));
      fields.Add(new FieldInfo("cd_barra", DbType.String, 15, true));
      fields.Add(new FieldInfo("is_nao_permite_desconto_palm", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("tp_venda", DbType.String, 1, false));
      fields.Add(new FieldInfo("cd_grupo", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("qt_embalagem_compra", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("tp_embalagem_compra", DbType.String, 2, false));
      fields.Add(new FieldInfo("qt_unidade_medida", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("tp_unidade_medida", DbType.String, 2, false));
      fields.Add(new FieldInfo("qt_minimo_venda_externa", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("qt_saldo", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("pr_icms", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("tp_icms", DbType.String, 2, false));
      fields.Add(new FieldInfo("tp_promocao", DbType.String, 1, false));
      fields.Add(new FieldInfo("vl_venda_minimo", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("pr_margem_liquida_pauta", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_encargos", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_cmv_atual", DbType.Decimal, 0, false));
      tableStruct.Add(MobileTable.Produto, fields);

      // bi_foto is the only Binary column. SetParameters finds it by this table and this name and
      // re-encodes its bytes before they are inserted.
      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("nr_produto", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("bi_foto", DbType.Binary, 0, false));
      tableStruct.Add(MobileTable.ProdutoFoto, fields);

      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("cd_produto_grupo", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("nm_produto_grupo", DbType.String, 60, false));
      tableStruct.Add(MobileTable.ProdutoGrupo, fields);

      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("cd_plano_pgto", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("nm_plano_pgto", DbType.String, 40, false));
      fields.Add(new FieldInfo("is_a_vista", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_boleto", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_cheque", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("nr_max_parcela", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("nr_max_dias_entrada", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("nr_max_dias_parcela1", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("nr_max_periodicidade", DbType.Int32, 0, true));      
      tableStruct.Add(MobileTable.PlanoPgto, fields);

      // The percentage is keyed only by the description text returned by GetSelectPrecoAcrescimo.
      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("ds_preco_acrescimo", DbType.String, 40, true));
      fields.Add(new FieldInfo("pr_preco_acrescimo", DbType.Decimal, 0, false));
      tableStruct.Add(MobileTable.PrecoAcrescimo, fields);

      // GetSelectReceber returns these aliases, and GetSelectConsultaDebitos returns the same set.
      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("nr_documento", DbType.String, 30, false));
      fields.Add(new FieldInfo("nr_digito", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("cd_cliente", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("dt_emissao", DbType.Date, 0, false));
      fields.Add(new FieldInfo("dt_vencimento", DbType.Date, 0, false));
      fields.Add(new FieldInfo("vl_titulo", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_saldo", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("ds_especie", DbType.String, 10, false));
      tableStruct.Add(MobileTable.Receber, fields);

      // Single-row settings table. Its column order differs from the select list of
      // GetSelectParametro, which works because SetParameters matches values by name.
      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("nr_versao_banco_dados", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("dh_atualizacao", DbType.DateTime, 0, false));
      fields.Add(new FieldInfo("tp_venda_cliente_bloqueado", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("pr_desconto_maximo", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("pr_acrescimo_maximo", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("nr_dias_historico_pedidos", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("tp_acao_faturar_pedido_sem_saldo", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("is_permitir_alterar_preco_venda", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_permitir_devolucao", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_permitir_bonificacao", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_permitir_vender_sem_saldo", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_desabilitar_pre_cadastro", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_enviar_produtos_sem_saldo", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_habilitar_saldo_flex", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_transferir_saldo_flex_negativo_prox_mes", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_transferir_saldo_flex_positivo_prox_mes", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("vl_limite_flex_positivo", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_limite_flex_negativo", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("is_verificar_limite_venda_a_vista", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_bloquear_cliente_sem_limite", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_pauta_por_cliente", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_validar_plano_pgto_e_preco_acrescimo", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_permitir_vender_unitario_fracionado", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_todos_precos_lucro_real", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_bloq_venda_limite_estourar_durante_venda", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_ocultar_pmz", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_ocultar_margem_liquida", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_desconto_somente_flex_positivo", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("is_permitir_alterar_preco_panfleto", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("tx_juros", DbType.Decimal, 0, false));
      tableStruct.Add(MobileTable.Parametro, fields);

      // Filled from one aggregate row. The _semanal columns repeat the monthly sums, restricted to
      // the current week.
      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("nr_mes", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("nr_ano", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("vl_pedido", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_faturado", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_faturado_avista", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_faturado_aprazo", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_comissao", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_pedido_semanal", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_faturado_semanal", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_faturado_avista_semanal", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_faturado_aprazo_semanal", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_comissao_semanal", DbType.Decimal, 0, false));
      tableStruct.Add(MobileTable.Comissao, fields);

      // Flex balance per month and year, newest first, as GetSelectFlex orders it.
      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("nr_mes", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("nr_ano", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("vl_credito", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_debito", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_saldo", DbType.Decimal, 0, false));
      tableStruct.Add(MobileTable.Flex, fields);

      // Pautas reachable by the seller. is_padrao marks the supervisor's default pauta.
      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("cd_pauta", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("ds_pauta", DbType.String, 30, false));
      fields.Add(new FieldInfo("is_padrao", DbType.Boolean, 0, false));
      fields.Add(new FieldInfo("tp_destinatario", DbType.Int32, 0, false));
      tableStruct.Add(MobileTable.Pauta, fields);

      // Price and commission for each product within a pauta. cd_grade_classificacao points at
      // GradeClassificacao.
      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("cd_pauta", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("nr_produto", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("vl_venda_pauta", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_venda_simples", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("vl_bonificado", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("pr_comissao", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("cd_grade_classificacao", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("pr_desconto_maximo", DbType.Decimal, 0, false));
      tableStruct.Add(MobileTable.PautaItem, fields);

      // Flyer prices valid between dt_inicial and dt_final, optionally per pauta.
      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("nr_produto", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("dt_inicial", DbType.Date, 0, false));
      fields.Add(new FieldInfo("dt_final", DbType.Date, 0, false));
      fields.Add(new FieldInfo("cd_pauta", DbType.Int32, 0, false));
      fields.Add(new FieldInfo("vl_venda", DbType.Decimal, 0, false));
      tableStruct.Add(MobileTable.ProdutoPanfleto, fields);

      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("cd_cliente", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("nr_dia", DbType.Int32, 0, true));
      tableStruct.Add(MobileTable.RotaDia, fields);

      // One row per order item from the past year, with the total already multiplied out by the
      // query.
      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("cd_cliente", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("dt_venda", DbType.Date, 0, true));
      fields.Add(new FieldInfo("nr_produto", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("qt_item", DbType.Decimal, 0, true));
      fields.Add(new FieldInfo("vl_venda_original", DbType.Decimal, 0, true));
      fields.Add(new FieldInfo("vl_venda_final", DbType.Decimal, 0, true));
      fields.Add(new FieldInfo("vl_venda_total", DbType.Decimal, 0, true));
      fields.Add(new FieldInfo("pr_acrescimo_prazo_pgto", DbType.Decimal, 0, false));
      fields.Add(new FieldInfo("nm_plano_pgto", DbType.String, 30, false));
      tableStruct.Add(MobileTable.HistoricoVenda, fields);

      // Lookup rows referenced by cd_grade_classificacao in Produto and PautaItem.
      fields = new List<FieldInfo>();
      fields.Add(new FieldInfo("cd_grade_classificacao", DbType.Int32, 0, true));
      fields.Add(new FieldInfo("ds_grade_classificacao", DbType.String, 50, false));
      fields.Add(new FieldInfo("ds_cor_fundo", DbType.String, 20, false));
      tableStruct.Add(MobileTable.GradeClassificacao, fields);
    }

    #region Recupera SQL
    private static string GetSelectCliente(bool todosClientes, bool pautaPorCliente, bool isHabilitaPautaSupervisor)
    {
      // is_bloqueado is true when any block row has no dt_desbloqueio, and ds_bloqueio takes the
      // type name of one such row. is_simples_nacional is false when the limit date is null.
      // vl_pedido_faturado_pendente is null when no matching order item exists, because SQL sum
      // over no rows yields null.
      return @" select
                 b.cd_base            as cd_cliente,
                 b.nm_base            as nm_cliente,
                 b.nm_fantasia        as nm_fantasia,
                 b.nr_cpf_cnpj        as nr_cpf_cnpj,
                 c.nm_cidade          as nm_cidade,
                 nm_bairro            as nm_bairro,
                 c.cd_uf              as cd_uf,
                 l.nm_logradouro      as nm_logradouro,
                 b.ds_complemento     as ds_complemento,
                 (
                   select
                     tel.ds_valor
                   from cadastro.tb_base_contato tel
                   where tel.cd_base = b.cd_base
                   and   cd_comunicacao = 1
                   and tp_principal = 'S'
                   limit 1
                 ) as nr_fone,
                 exists(
                             select
                               bl.cd_cliente_bloqueio
                             from cadastro.tb_cliente_bloqueio bl
                             where bl.cd_base_cliente = b.cd_base
                             and   bl.dt_desbloqueio is null
                             limit 1
                         ) as is_bloqueado,
( select nm_cliente_tipo_bloqueio 
from cadastro.tb_cliente_bloqueio bloq
join cadastro.tb_cliente_tipo_bloqueio ttipo on ttipo.cd_cliente_tipo_bloqueio = bloq.cd_cliente_tipo_bloqueio
where bloq.cd_base_cliente = b.cd_base and bloq.dt_desbloqueio is null
limit 1
) as ds_bloqueio,
                 coalesce(b.dt_limite_simples_nacional >= current_date, false) as is_simples_nacional,
(select l.vl_tit_limite from cadastro.sp_consulta_limite(b.cd_base) l) as vl_limite,
(select l.vl_tit_diponivel from cadastro.sp_consulta_limite(b.cd_base) l) as vl_limite_disponivel,
(
  select
    sum(oi.vl_total) as vl_total
  from orcamento.tb_orcamento o 
       join orcamento.vw_orcamento_item oi
         on oi.cd_orcamento = o.cd_orcamento
  where o.cd_base_cliente = b.cd_base
  and   o.tp_situacao = 'F'
  and   o.is_bonificado = 'N'
  and   o.is_visivel = 'S'
  and   o.is_cancelado = 'N'
  and   oi.is_visivel = 'S' 
) as vl_pedido_faturado_pendente,(select r_cd_pauta from orcamento.fn_get_cd_pauta(cli.cd_base_cliente, " + (isHabilitaPautaSupervisor ? ":cd_base_vendedor" : "cli.cd_base_vendedor") + @")) as cd_pauta,
 cli.is_cliente_vip = 'S' as is_cliente_vip, (select cadastro.fn_get_base_tp_destinatario(b.cd_base)) as tp_destinatario,
 coalesce(cli.cd_base_vendedor, 0) as cd_base_vendedor
 from cadastro.tb_base b
      join cadastro.tb_cliente cli
        on cli.cd_base_cliente = b.cd_base
      left join cadastro.tb_cidade c
        on c.cd_cidade = b.cd_cidade
      left join cadastro.tb_bairro ba
        on ba.cd_bairro = b.cd_bairro
      left join cadastro.tb_logradouro l
        on l.cd_logradouro = b.cd_logradouro
      left join cadastro.tb_logradouro_tipo t
        on t.cd_logradouro_tipo = l.cd_logradouro
where b.is_ativo = 'S'" + (todosClientes ? "" : " and cli.cd_base_vendedor = :cd_base_vendedor") + @"
order by
  b.nm_base
";
    }

    /// <summary>
    /// Payment plans flagged is_palm for the clients of GetSelectClienteʼs result. The client query
    /// is nested as a subquery, so its filters and its :cd_base_vendedor placeholders carry over
    /// here.
    /// </summary>
    private static string GetClientePlanoPgto(bool todosClientes, bool isHabilitaPautaSupervisor)
    {
      return @"   select
                          cpg.cd_base_cliente as cd_cliente,
                          pg.cd_plano_pgto
                        from cadastro.tb_cliente_plano_pgto cpg
                             join cadastro.tb_plano_pgto pg
                               on pg.nr_plano_pgto = cpg.nr_plano_pgto
                        where pg.is_palm = 'S'
                        and   cpg.cd_base_cliente in (select c.cd_cliente from (" + GetSelectCliente(todosClientes, false, isHabilitaPautaSupervisor) + @") c)
                        order by
                          cpg.cd_base_cliente";
    }

    /// <summary>
    /// Builds product rows from fn_get_custo_venda_pauta_item for the seller's pautas. Stock comes
    /// from the store that fn_get_nr_loja_vendedor returns for that seller. distinct drops rows
    /// that repeat in every column.
    /// </summary>
    private static string GetSelectProduto()
    {
      // tp_promocao is 'N' only when fn_get_pdv reports tp_preco 'N'. A null tp_preco makes the
      // comparison unknown, so it falls to 'S'.
      return @"select distinct
                pi.cd_pauta,
                p.nr_produto,
                p.nm_produto,
                (select produto.fn_get_codbarra_padrao(p.nr_produto, false)) as cd_barra,
                p.is_nao_permite_desconto_palm,
                p.tp_venda,
                p.cd_depto_secao as cd_grupo,
                p.qt_embalagem as qt_embalagem_compra,
                p.tp_embalagem as tp_embalagem_compra,
                p.qt_unidade_medida,
                p.tp_unidade_medida,
                p.qt_minimo_venda_externa,
                case when (select tp_preco from produto.fn_get_pdv(pi.cd_loja_pauta, p.cd_produto, current_date)) = 'N' then 'N' else 'S' end as tp_promocao,
                (select qt_saldo from saldo.fn_get_saldo_geral(cadastro.fn_get_nr_loja_vendedor(:cd_base_vendedor), p.nr_produto)) as qt_saldo,
                pi.pr_icms,
                pi.ds_icms as tp_icms,
                pi.vl_pmz as vl_venda_minimo,
                pi.pr_margem_liquida_pauta as pr_margem_liquida_pauta,
                pi.vl_encargos as vl_encargos,
                pi.vl_cmv_atual as vl_cmv_atual,
                pi.cd_grade_classificacao
            from orcamento.fn_get_custo_venda_pauta_item(null, null, :cd_base_vendedor) pi
                 join produto.tb_produto p on p.cd_produto = pi.cd_produto
            order by p.nm_produto";
    }

    /// <summary>
    /// Photo rows for products present in any of the seller's pautas. These pautas are the ones set
    /// on the seller's clients, the seller's default pauta, and the supervisor's destination pautas
    /// 2 and 3. Rows with a null bi_foto are skipped, and null pauta ids from the union match
    /// nothing in the in list.
    /// </summary>
    private static string GetSelectProdutoFoto()
    {
      return @"select pf.nr_produto,
                           pf.bi_foto
                    from produto.tb_produto_foto pf
                         inner join orcamento.tb_pauta_item pi on (pi.cd_produto = produto.fn_get_cd_produto(pf.nr_produto))
                    where pf.bi_foto is not null and
                          pi.cd_pauta in (
                                           select distinct c.cd_pauta
                                           from cadastro.tb_cliente c
                                           where c.cd_base_vendedor = :cd_base_vendedor and
                                                 c.cd_pauta is not null
                                           union
                                           select cadastro.fn_get_cd_pauta_padrao_vendedor(:cd_base_vendedor)
                                           union
                                           select s.cd_pauta_destinatario_2
                                           from cadastro.tb_vendedor v
                                                join cadastro.tb_supervisor s on
                                                  s.cd_base_supervisor = v.cd_base_supervisor
                                           where v.cd_base_vendedor = :cd_base_vendedor
                                           union
                                           select s.cd_pauta_destinatario_3
                                           from cadastro.tb_vendedor v
                                                join cadastro.tb_supervisor s on
                                                  s.cd_base_supervisor = v.cd_base_supervisor
                                           where v.cd_base_vendedor = :cd_base_vendedor
                          )
                     order by pf.nr_produto;";
    }

    /// <summary>
    /// All product departments or sections, unfiltered, used as product groups. Produto.cd_grupo
    /// holds the same code.
    /// </summary>
    private static string GetSelectProdutoGrupo()
    {
      return @" select
  ds.cd_depto_secao as cd_produto_grupo,
  ds.nm_depto_secao as nm_produto_grupo
from produto.tb_depto_secao ds
order by
  ds.nm_depto_secao";
    }

    /// <summary>
    /// Only active plans flagged is_palm. Each 'S'/'N' column is turned into a boolean by comparing
    /// it with 'S'.
    /// </summary>
    private static string GetSelectPlanoPgto()
    {
      return @" select
  cd_plano_pgto,
  nm_plano_pgto,
  is_avista = 'S' as is_a_vista,
  is_boleto = 'S' as is_boleto,
  tp_cheque = 'S' as is_cheque,
  nr_max_parcela, 
  nr_max_dias_entrada, 
  nr_max_dias_parcela1, 
  nr_max_periodicidade
from cadastro.tb_plano_pgto where tp_ativo = 'S'
and   is_palm  = 'S'
order by
  nm_plano_pgto";
    }

    /// <summary>
    /// Every acrescimo row, without any filter by seller.
    /// </summary>
    private static string GetSelectPrecoAcrescimo()
    {
      return @" select
  ds_preco_acrescimo,
  pr_acrescimo as pr_preco_acrescimo
from orcamento.tb_pauta_prazo
order by
  ds_preco_acrescimo";
    }

    /// <summary>
    /// Open receivables, meaning rows with saldo above 0, of clients whose seller is
    /// :cd_base_vendedor. No order is imposed.
    /// </summary>
    private static string GetSelectReceber()
    {
      return @" select
  r.nr_titulo as nr_documento,
  r.nr_digito,
  r.cd_base_cliente as cd_cliente,
  r.dt_emissao,
  r.dt_vcto as dt_vencimento,
  r.vl_valor as vl_titulo,
  r.vl_saldo,
  t.nm_titulo_tipo as ds_especie
from receber.tb_receber r
     join cadastro.tb_titulo_tipo t
       on t.cd_titulo_tipo = r.cd_titulo_tipo
     join cadastro.tb_cliente c
       on c.cd_base_cliente = r.cd_base_cliente
     join cadastro.tb_vendedor v
       on v.cd_base_vendedor = c.cd_base_vendedor
where v.cd_base_vendedor = :cd_base_vendedor
and   r.vl_saldo > 0 "; 
    }

    /// <summary>
    /// Open debts of one client, read from sp_get_titulos_abertos. The client id is written into
    /// the text twice as an integer literal, so this query has no placeholders. vl_saldo repeats
    /// r_vl_valor. ds_especie takes the carteira name when it starts with 'CH' and the title type
    /// name otherwise.
    /// </summary>
    public static string GetSelectConsultaDebitos(int cd_cliente)
    {
      return " select" +
             "   r_nr_titulo as nr_documento," +
             "   r_nr_digito as nr_digito," +
             "  " + cd_cliente + " as cd_cliente," +
             "   r_dt_inc as dt_emissao," +
             "   r_dt_vcto as dt_vencimento," +
             "   r_vl_valor as vl_titulo," +
             "   r_vl_valor as vl_saldo," +
             "   case when substring(r_nm_titulo_carteira, 1, 2) = 'CH' then r_nm_titulo_carteira else r_nm_titulo_tipo end as ds_especie" +
             "  from receber.sp_get_titulos_abertos(" + cd_cliente + ", null, null, null, 'S')";
    }

    /// <summary>
    /// nr_versao_banco_dados is fixed at MOVEL_VERSAO_BANCO_DADOS (15) in the text. Each setting is read with a default value:
    /// the _str flags become booleans through the comparison = 'S'. cd_base_vendedor is put into
    /// the text as an integer, and 0 when there is no user.
    /// </summary>
    private static string GetSelectParametro(int cd_base_vendedor)
    {
      return @"select
                        " + MobileDataBase.MOVEL_VERSAO_BANCO_DADOS + @" as nr_versao_banco_dados,
                        cast(current_timestamp as dm_datahora) as dh_atualizacao,
                        cast(sistema.fn_get_parametro('MOVEL_TP_VENDA_CLIENTE_BLOQUEADO', 1) as integer) as tp_venda_cliente_bloqueado,
                        sistema.fn_get_parametro_float('MOVEL_PR_DESCONTO_MAXIMO', 0) as pr_desconto_maximo,
                        sistema.fn_get_parametro_float('MOVEL_PR_ACRESCIMO_MAXIMO', 0) as pr_acrescimo_maximo,
                        sistema.fn_get_parametro('MOVEL_NR_DIAS_HISTORICO_PEDIDOS', 0) as nr_dias_historico_pedidos,
                        sistema.fn_get_parametro('MOVEL_TP_ACAO_FATURAR_PEDIDO_SEM_SALDO', 0) as tp_acao_faturar_pedido_sem_saldo,
                        sistema.fn_get_parametro_str('MOVEL_IS_PERMITIR_ALTERAR_PRECO_VENDA', 'N') = 'S' as is_permitir_alterar_preco_venda,
                        sistema.fn_get_parametro_str('MOVEL_IS_PERMITIR_DEVOLUCAO', 'N') = 'S' as is_permitir_devolucao,
                        sistema.fn_get_parametro_str('MOVEL_IS_PERMITIR_BONIFICACAO', 'N') = 'S' as is_permitir_bonificacao,
                        sistema.fn_get_parametro_str('MOVEL_IS_PERMITIR_VENDER_SEM_SALDO', 'N') = 'S' as is_permitir_vender_sem_saldo,
                        sistema.fn_get_parametro_str('MOVEL_IS_DESABILITAR_PRE_CADASTRO', 'N') = 'S' as is_desabilitar_pre_cadastro,
                        sistema.fn_get_parametro_str('MOVEL_IS_ENVIAR_PRODUTOS_SEM_SALDO', 'N') = 'S' as is_enviar_produtos_sem_saldo,
                        sistema.fn_get_parametro_str('MOVEL_IS_HABILITAR_SALDO_FLEX', 'N') = 'S' as is_habilitar_saldo_flex,
                        sistema.fn_get_parametro_str('MOVEL_IS_TRANSFERIR_SALDO_FLEX_NEGATIVO_PROX_MES', 'N') = 'S' as is_transferir_saldo_flex_negativo_prox_mes,
                        sistema.fn_get_parametro_str('MOVEL_IS_TRANSFERIR_SALDO_FLEX_POSITIVO_PROX_MES', 'N') = 'S' as is_transferir_saldo_flex_positivo_prox_mes,(select vl_limite_positivo_flex from cadastro.tb_vendedor where cd_base_vendedor = " + cd_base_vendedor.ToString() + @") as vl_limite_flex_positivo,(select vl_limite_negativo_flex from cadastro.tb_vendedor where cd_base_vendedor = " + cd_base_vendedor.ToString() + @") as vl_limite_flex_negativo,sistema.fn_get_parametro_str('MOVEL_IS_VERIFICAR_LIMITE_VENDA_A_VISTA', 'N') = 'S' as is_verificar_limite_venda_a_vista,
                        sistema.fn_get_parametro_str('MOVEL_IS_BLOQUEAR_CLIENTE_SEM_LIMITE', 'N') = 'S' as is_bloquear_cliente_sem_limite,
                        sistema.fn_get_parametro_str('ATAC_PAUTA_POR_CLIENTE', 'N') = 'S' as is_pauta_por_cliente,
                        sistema.fn_get_parametro_str('MOVEL_IS_VALIDAR_PLANO_PGTO_E_PRECO_ACRESCIMO', 'N') = 'S' as is_validar_plano_pgto_e_preco_acrescimo,
                        sistema.fn_get_parametro_str('VENDERPRODUTOFRACIONADO_ORC', 'N') = 'S' as is_permitir_vender_unitario_fracionado,
                        sistema.fn_get_parametro_str('MOVEL_IS_TODOS_PRECOS_LUCRO_REAL', 'N') = 'S' as is_todos_precos_lucro_real,
                        sistema.fn_get_parametro_str('MOVEL_PANFLETO_ALTERA_PRECO', 'S') = 'S' as is_permitir_alterar_preco_panfleto,
                        sistema.fn_get_parametro_str('MOVEL_IS_BLOQ_VENDA_LIMITE_ESTOURAR_DURANTE_VENDA', 'N') = 'S' as is_bloq_venda_limite_estourar_durante_venda,
                        sistema.fn_get_parametro_str('MOVEL_IS_OCULTAR_PMZ', 'N') = 'S' as is_ocultar_pmz,
                        sistema.fn_get_parametro_str('MOVEL_IS_OCULTAR_MARGEM_LIQUIDA', 'N') = 'S' as is_ocultar_margem_liquida,
                        sistema.fn_get_parametro_str('MOVEL_IS_DESCONTO_SOMENTE_FLEX_POSITIVO', 'N') = 'S' as is_desconto_somente_flex_positivo,
                        (select tx_juros from cadastro.tb_taxa where nr_taxa = 1 order by dt_inc desc limit 1) as tx_juros";
    }

    /// <summary>
    /// Returns one row for the current month of the seller's released, visible, uncancelled and
    /// non-bonus orders with the listed cd_movimento_tipo values. An aggregate without group by
    /// still returns one row when nothing matches, with null sums. The week tests compare
    /// PostgreSQL week numbers of dt_recebimento and today, inside the month filter. À vista and a
    /// prazo split on the plan's is_avista.
    /// </summary>
    private static string GetSelectComissao()
    {
      return @" select
  extract(month from current_date) as nr_mes,
  extract(year  from current_date) as nr_ano,
  sum(oi.vl_total_pedido) as vl_pedido,
  sum(oi.vl_total_faturado) as vl_faturado,
  sum(fn_if(p.is_avista = 'S', oi.vl_total_faturado, 0)) as vl_faturado_avista,
  sum(fn_if(p.is_avista <> 'S', oi.vl_total_faturado, 0)) as vl_faturado_aprazo,
  sum(oi.vl_total_comissao) as vl_comissao,
  sum(fn_if(extract(week from o.dt_recebimento) = extract(week from current_date), oi.vl_total_pedido, 0)) as vl_pedido_semanal,
  sum(fn_if(extract(week from o.dt_recebimento) = extract(week from current_date), oi.vl_total_faturado, 0)) as vl_faturado_semanal,
  sum(fn_if(extract(week from o.dt_recebimento) = extract(week from current_date), fn_if(p.is_avista = 'S', oi.vl_total_faturado, 0), 0)) as vl_faturado_avista_semanal,
  sum(fn_if(extract(week from o.dt_recebimento) = extract(week from current_date), fn_if(p.is_avista <> 'S', oi.vl_total_faturado, 0), 0)) as vl_faturado_aprazo_semanal,
  sum(fn_if(extract(week from o.dt_recebimento) = extract(week from current_date), oi.vl_total_comissao, 0)) as vl_comissao_semanal
from orcamento.tb_orcamento o
     join orcamento.vw_orcamento_item oi
       on oi.cd_orcamento = o.cd_orcamento
     left join cadastro.tb_plano_pgto p
       on p.cd_plano_pgto = o.cd_plano_pgto
where o.cd_base_vendedor = :cd_base_vendedor
and   o.cd_movimento_tipo in(33, 34, 37)
and   o.dt_liberacao is not null
and   o.is_bonificado = 'N'
and   o.is_visivel    = 'S'
and   o.is_cancelado  = 'N'
and   oi.is_visivel   = 'S'
and   oi.is_cancelado = 'N'
and   extract(month from o.dt_recebimento) = extract(month from current_date)
and   extract(year  from o.dt_recebimento) = extract(year  from current_date)";
    }

    /// <summary>
    /// Monthly flex balances of :cd_base_vendedor, newest year and month first.
    /// </summary>
    private static string GetSelectFlex()
    {
      return @" select
  f.nr_mes,
  f.nr_ano,
  f.vl_credito,
  f.vl_debito,
  f.vl_saldo
from orcamento.vw_saldo_flex_mes f
where cd_base_vendedor = :cd_base_vendedor
order by
  nr_ano desc,
  nr_mes desc";
    }

    /// <summary>
    /// Pautas not yet deactivated, where a deactivation date later than today still counts as
    /// active. The candidate set is the supervisor's pauta and destination pautas 2 and 3. When
    /// pautaPorCliente is true, it also takes the pautas set on the seller's clients. union removes
    /// duplicate ids.
    /// </summary>
    private static string GetSelectPauta(bool pautaPorCliente)
    {
      return @" select
  p.cd_pauta,
  p.ds_pauta,
  p.tp_destinatario,
  (p.cd_pauta = (select cadastro.fn_get_cd_pauta_padrao_supervisor(:cd_base_vendedor))) as is_padrao
from orcamento.tb_pauta p
where  (p.dh_desativacao is null or current_date < p.dh_desativacao) and 
p.cd_pauta in (" + (pautaPorCliente ? " select distinct c.cd_pauta from cadastro.tb_cliente c where c.cd_base_vendedor = :cd_base_vendedor union" : "") + @" select s.cd_pauta from cadastro.tb_vendedor v join cadastro.tb_supervisor s on s.cd_base_supervisor = v.cd_base_supervisor where v.cd_base_vendedor = :cd_base_vendedor union select s.cd_pauta_destinatario_2 from cadastro.tb_vendedor v join cadastro.tb_supervisor s on s.cd_base_supervisor = v.cd_base_supervisor where v.cd_base_vendedor = :cd_base_vendedor union select s.cd_pauta_destinatario_3 from cadastro.tb_vendedor v join cadastro.tb_supervisor s on s.cd_base_supervisor = v.cd_base_supervisor where v.cd_base_vendedor = :cd_base_vendedor
                    )
order by
  p.cd_pauta";
    }

    /// <summary>
    /// Items of the same pauta set as GetSelectPauta, limited to products flagged is_pauta.
    /// pr_comissao falls back to the product's per_comissao when the item's value is 0 or null. For
    /// example, an item rate of 0 with a product rate of 2.5 yields 2.5.
    /// </summary>
    private static string GetSelectPautaItem(bool pautaPorCliente)
    {
      return @" select 
    p.cd_pauta,
    pro.nr_produto,
    pi.vl_venda_pauta,
    (select vl_venda_osn from produto.fn_get_valor_osn_palm(cadastro.fn_get_nr_loja_vendedor(:cd_base_vendedor), pro.nr_produto, pi.vl_venda_pauta)) as vl_venda_simples,
    pi.vl_bonificado,
    coalesce(nullif(pi.pr_comissao, 0), pro.per_comissao) as pr_comissao, 
    pi.cd_grade_classificacao, 
    pi.pr_desconto_maximo
  from orcamento.tb_pauta p
       join orcamento.tb_pauta_item pi
       on pi.cd_pauta = p.cd_pauta
       join produto.tb_produto pro
       on pro.cd_produto = pi.cd_produto
where  (p.dh_desativacao is null or current_date < p.dh_desativacao) and 
p.cd_pauta in (" + (pautaPorCliente ? " select distinct c.cd_pauta from cadastro.tb_cliente c where c.cd_base_vendedor = :cd_base_vendedor union" : "") + @" select s.cd_pauta from cadastro.tb_vendedor v join cadastro.tb_supervisor s on s.cd_base_supervisor = v.cd_base_supervisor where v.cd_base_vendedor = :cd_base_vendedor union select s.cd_pauta_destinatario_2 from cadastro.tb_vendedor v join cadastro.tb_supervisor s on s.cd_base_supervisor = v.cd_base_supervisor where v.cd_base_vendedor = :cd_base_vendedor union select s.cd_pauta_destinatario_3 from cadastro.tb_vendedor v join cadastro.tb_supervisor s on s.cd_base_supervisor = v.cd_base_supervisor where v.cd_base_vendedor = :cd_base_vendedor
                    ) and pro.is_pauta   = 'S'
order by
  p.cd_pauta";
    }

    /// <summary>
    /// Visit days of each client on the seller's route, one row per client and day.
    /// </summary>
    private static string GetSelectRotaDia()
    {
      return @"select 
  
                      r.cd_base_cliente as cd_cliente,
                      r.nr_dia
                    from cadastro.tb_vendedor_rota_dia r
                    where r.cd_base_vendedor = :cd_base_vendedor";
    }

    /// <summary>
    /// Flyer prices whose date range includes today, with both ends inclusive, across all pautas
    /// and not filtered by seller.
    /// </summary>
    private static string GetSelectProdutoPanfleto()
    {
      return @"select nr_produto,
                           dt_inicial,
                           dt_final,
                           cd_pauta,
                           vl_venda
                    from produto.vw_campanha_panfleto_pauta
                    where dt_inicial <= current_date and
                          dt_final >= current_date";
    }

    /// <summary>
    /// Visible order history from the last year of the seller's clients (of every client when the
    /// user sees all clients), ordered by client and then sale date.
    /// </summary>
    private static string GetSelectHistoricoVenda(bool todosClientes)
    {
      // vl_venda_total is computed per item. For example, qt_item 3 with vl_venda_final 4.50 gives
      // 13.50. The plan is left-joined, so orders without a plan keep their rows with a null
      // nm_plano_pgto.
      return @"select
                      o.cd_base_cliente as cd_cliente,
                      o.dt_inc as dt_venda,
                      oi.nr_produto,
                      oi.qt_item,
                      oi.vl_venda_original,
                      oi.vl_venda_final,
                      oi.qt_item * oi.vl_venda_final as vl_venda_total,
                      o.pr_acrescimo_prazo_pgto,
                      p.nm_plano_pgto
                    from orcamento.tb_orcamento o
                         join orcamento.tb_orcamento_item oi
                           on oi.cd_orcamento = o.cd_orcamento
                         left join cadastro.tb_plano_pgto p
                           on p.cd_plano_pgto = o.cd_plano_pgto
                    where  o.dt_inc >= current_date - interval '1 year'
                    and   o.is_visivel = 'S'
                    and   oi.is_visivel = 'S'" + (todosClientes ? "" : @"
                    and   o.cd_base_cliente in (select c.cd_base_cliente from cadastro.tb_cliente c where c.cd_base_vendedor = :cd_base_vendedor)") + @"
                    order by
                      1, 2";
    }

    /// <summary>
    /// Every classification row, without any filter or order.
    /// </summary>
    private static string GetSelectGradeClassificacao()
    {
      return @"select 
            cd_grade_classificacao,
            ds_grade_classificacao,
            ds_cor_fundo
            from sistema.tb_grade_classificacao";
    }

    /// <summary>
    /// Returns the query for a table, with PostgreSQL-style :cd_base_vendedor placeholders that the
    /// caller binds. A null usuario counts as a restricted user without supervisor pauta, and 0 is
    /// used as seller for Parametro. The Pauta, PautaItem and Cliente texts also depend on the
    /// current value of ParametroMovel.Is_pauta_por_cliente.
    /// </summary>
    public static string GetSelectStatement(MobileTable table, Usuario usuario)
    {
      switch (table)
      {
        case MobileTable.Cliente:
          return GetSelectCliente(usuario != null && usuario.is_todos_clientes, ParametroMovel.Is_pauta_por_cliente, usuario != null && usuario.is_habilita_pauta_supervisor);
        case MobileTable.ClientePlanoPgto:
          return GetClientePlanoPgto(usuario != null && usuario.is_todos_clientes, usuario != null && usuario.is_habilita_pauta_supervisor);
        case MobileTable.Produto:
          return GetSelectProduto();
        case MobileTable.ProdutoFoto:
          return GetSelectProdutoFoto();
        case MobileTable.ProdutoGrupo:
          return GetSelectProdutoGrupo();
        case MobileTable.PlanoPgto:
          return GetSelectPlanoPgto();
        case MobileTable.PrecoAcrescimo:
          return GetSelectPrecoAcrescimo();
        case MobileTable.Receber:
          return GetSelectReceber();
        case MobileTable.Parametro:
          return GetSelectParametro(usuario == null ? 0 : usuario.cd_vendedor);
        case MobileTable.Comissao:
          return GetSelectComissao();
        case MobileTable.Flex:
          return GetSelectFlex();
        case MobileTable.Pauta:
          return GetSelectPauta(ParametroMovel.Is_pauta_por_cliente);
        case MobileTable.PautaItem:
          return GetSelectPautaItem(ParametroMovel.Is_pauta_por_cliente);
        case MobileTable.RotaDia:
          return GetSelectRotaDia();
        case MobileTable.HistoricoVenda:
          return GetSelectHistoricoVenda(usuario != null && usuario.is_todos_clientes);
        case MobileTable.ProdutoPanfleto:
          return GetSelectProdutoPanfleto();
        case MobileTable.GradeClassificacao:
          return GetSelectGradeClassificacao();
        // Tables without a query get an empty string. GetMobileTableSQLCount relies on this to
        // leave them out of its count.
        default:
          return "";
      }
    }

    /// <summary>
    /// Counts the tables that have a select statement by asking GetSelectStatement for each enum
    /// value with a null user. Each case passes the null checks, so this call needs no user.
    /// </summary>
    public static int GetMobileTableSQLCount()
    {
      int result = 0;
      foreach (MobileTable table in Enum.GetValues(typeof(MobileTable)))
      {
        if (!GetSelectStatement(table, null).IsEmpty(true))
        {
          result += 1;
        }
      }
      return result;
    }
    #endregion

    #region Recuperação de dados

    /// <summary>
    /// Refills the insert parameters from one fetched row, one parameter per column of the table,
    /// named like the :name placeholders of GetInsertStatement. Clearing first keeps values from a
    /// previous row from carrying over when the collection is reused.
    /// </summary>
    public static void SetParameters(MobileTable table, SQLiteParameterCollection parameters, DataRow row)
    {
      parameters.Clear();
      foreach (FieldInfo field in tableStruct[table])
      {
        object value = row.GetValue(field.Name, true);
        // Only the photo bytes of ProdutoFoto are transformed. Every other value, including null,
        // is passed through as read from the row.
        if (table == MobileTable.ProdutoFoto &&
          field.Name.EqualsIgnoreCase("bi_foto", false) &&
          value != null && value is byte[])
        {
          try
          {
            // The bytes are copied into a stream that is rewound to position 0, so that the image
            // decoder reads from the start.
            byte[] inputImage = (byte[])value;
            using (MemoryStream sourceStream = new MemoryStream())
            {
              try
              {
                sourceStream.Write(inputImage, 0, inputImage.Length);
                sourceStream.Flush();
                sourceStream.Position = 0;
                using (MemoryStream convertedStream = new MemoryStream())
                {
                  try
                  {
                    ResizeAndConvertImage(sourceStream, convertedStream);
                    convertedStream.Flush();
                    // value is replaced only after the conversion succeeds. If anything throws,
                    // the original bytes are kept and inserted unchanged.
                    value = convertedStream.ToArray();
                  }
                  finally
                  {
                    sourceStream.Close();
                  }
                }
              }
              finally
              {
                sourceStream.Close();
              }
            }
          }
          catch(Exception ex)
          {
            // The error is written to image_convert_error.log in the log directory, and the loop
            // goes on with the next column.
            string errorFile = System.IO.Path.Combine(Manager.GetLogDir(), "image_convert_error.log");
            LogUtils.WriteError("Erro no processo de redimensionamento/conversão de imagem", ex, true, errorFile);
          }
        }
        // The DbType comes from tableStruct, not from the value's runtime type.
        parameters.Add(field.Name, field.Type).Value = value;
      }
    }

    /// <summary>
    /// Decodes an image and writes it as JPEG, scaling it so that its longer side is at most 512
    /// pixels while keeping its aspect ratio. Images within 512 pixels keep their size but are
    /// still re-encoded.
    /// </summary>
    private static void ResizeAndConvertImage(Stream input, Stream output)
    {
      using(var image = System.Drawing.Image.FromStream(input))
      {
        int newWidth = image.Width;
        int newHeight = image.Height;
        // Example: 1024x768 is wider, so it becomes 512 and 768*512/1024 = 384. An 800x600 image
        // taller than wide, stored as width 600 and height 800, becomes 384x512. A square falls
        // into the else branch and becomes 512x512.
        if (image.Width > 512 || image.Height > 512)
        {
          if (image.Width > image.Height)
          {
            newWidth = 512;
            // Integer division truncates the result. For example, 1000x333 gives 333*512/1000 =
            // 170.
            newHeight = (image.Height * 512) / image.Width;
          }
          else
          {
            newHeight = 512;
            newWidth = (image.Width * 512) / image.Height;
          }
        }

        using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(newWidth, newHeight))
        {
          using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
          {
            // Compositing and smoothing favour speed, while the bicubic interpolation keeps the
            // downscaled picture sharp.
            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighSpeed;
            graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
            graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            graphics.DrawImage(image, new System.Drawing.Rectangle(0, 0, newWidth, newHeight));

            // The JPEG is written to the output stream passed in by the caller, whose bytes
            // SetParameters then takes.
            bitmap.Save(output, System.Drawing.Imaging.ImageFormat.Jpeg);
          }
        }
      }
    }

    #endregion Métodos

    #region Geração da base de dados
    /// <summary>
    /// Builds one create table statement from the column list. Each column uses its TypeStatement,
    /// and lines are separated by CRLF.
    /// </summary>
    private static string GetCreateTableStatement(MobileTable table)
    {
      string result = "create table " + MobileTableHelper.GetTableName(table) + " (\r\n";
      foreach (FieldInfo field in tableStruct[table])
      {
        result += "  " + field.Name + " " + field.TypeStatement + ",\r\n";
      }
      // Trim drops the final CRLF, so the last character is the trailing comma, which Remove
      // deletes before the closing parenthesis is added. Example: "create table T (\r\n  a X,\r\n
      // b Y)".
      result = result.Trim();
      result = result.Remove(result.Length - 1, 1);
      return result + ")";
    }

    /// <summary>
    /// Returns one statement per enum value, in enum order, so every MobileTable needs a
    /// tableStruct entry, even one without a query.
    /// </summary>
    public static List<string> GetCreateStatements()
    {
      List<string> result = new List<string>();
      foreach (MobileTable table in Enum.GetValues(typeof(MobileTable)))
      {
        result.Add(GetCreateTableStatement(table));
      }
      return result;
    }

    /// <summary>
    /// Builds an insert whose columns and :name placeholders follow tableStruct order. Example for
    /// ClientePlanoPgto: "insert into T (cd_cliente, cd_plano_pgto) values (:cd_cliente,
    /// :cd_plano_pgto)". An empty column list would make Remove throw ArgumentOutOfRangeException.
    /// </summary>
    public static string GetInsertStatement(MobileTable table)
    {
      string fields = "";
      string args = "";
      foreach (FieldInfo field in tableStruct[table])
      {
        fields += field.Name + ", ";
        args += ":" + field.Name + ", ";
      }
      // Each loop pass appends ", ", so the last two characters are cut from both lists.
      fields = fields.Remove(fields.Length - 2, 2);
      args = args.Remove(args.Length - 2, 2);

      return "insert into " + MobileTableHelper.GetTableName(table) + " (" + fields + ") values (" + args + ")";
    }

    /// <summary>
    /// Formats one value as an SQL literal according to the column's DbType. null becomes the
    /// keyword null.
    /// </summary>
    private static string GetSQLValue(FieldInfo f, object value)
    {
      if (value == null)
      {
        return "null";
      }

      string result = null;
      switch (f.Type)
      {
        case DbType.Boolean:
          // Booleans become 1 or 0.
          result = System.Convert.ToBoolean(value) ? "1" : "0";
          break;
        case DbType.Decimal:
          // A culture whose decimal separator is a comma would print 12,5. Replacing the comma
          // gives the literal 12.5.
          result = value.ToString().Replace(",", ".");
          break;
        case DbType.Double:
          result = value.ToString().Replace(",", ".");
          break;
        case DbType.Date:
          // Date and time cases cast directly to DateTime, so any other value type throws
          // InvalidCastException.
          result = "'" + ((DateTime)value).ToString("yyyy-MM-dd") + "'";
          break;
        case DbType.Time:
          // In .NET formats, zz is the UTC offset in hours. For example, 14:05:09 at offset -03:00
          // prints '14:05:09:-03'.
          result = "'" + ((DateTime)value).ToString("HH:mm:ss:zz") + "'";
          break;
        case DbType.DateTime:
          result = "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss:zz") + "'";
          break;
        case DbType.String:
          // Embedded single quotes are doubled, so d'agua becomes 'd''agua'.
          result = "'" + value.ToString().Replace("'", "''") + "'";
          break;
        default:
          result = value.ToString();
          break;
      }

      return result;
    }

    #endregion Geração da base de dados

  }
}
