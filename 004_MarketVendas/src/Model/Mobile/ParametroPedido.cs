/*
 * Maps one column, ds_chave_unica_movel, of table parametro onto a string property.
 */
using Market.Lib.Persistence.Database.Map;

namespace Market.Vendas.Model.Mobile {
    [TableAttribute("parametro")]
    public class ParametroPedido {
        [Field(Name = "ds_chave_unica_movel", Domain = typeof(DmVarchar100))]
        public string Ds_chave_unica_movel { get; set; }
    }
}
