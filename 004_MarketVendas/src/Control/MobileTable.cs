/*
 * Lists seventeen table kinds, from Cliente to GradeClassificacao, as plain enum values numbered
 * from 0 in declaration order.
 */
namespace Market.Vendas.Control{
    public enum MobileTable{
        Cliente,
        ClientePlanoPgto,
        Produto,
        ProdutoFoto,
        ProdutoGrupo,
        PlanoPgto,
        PrecoAcrescimo,
        Receber,
        Parametro,
        Comissao,
        Flex,
        Pauta,
        PautaItem,
        RotaDia,
        HistoricoVenda,
        ProdutoPanfleto,
        GradeClassificacao,
    }
}
