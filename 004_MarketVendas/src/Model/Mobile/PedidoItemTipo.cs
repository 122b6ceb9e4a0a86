/*
 * Order item kinds, each tagged with a display name and one-letter code through EnumAttribute.
 */
using Market.Lib.Persistence.Database.Map;

namespace Market.Vendas.Model.Mobile{
    public enum PedidoItemTipo{
        [EnumAttribute("Venda", "V")]
        Venda = 0,
        [EnumAttribute("Devolução", "D")]
        Devolucao = 1,
        [EnumAttribute("Bonificação", "B")]
        Bonificacao = 2,
    }
}
