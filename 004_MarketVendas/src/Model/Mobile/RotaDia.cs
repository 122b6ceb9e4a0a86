/*
 * Maps a customer code to a day number in rota_dia; no field is marked as a key.
 */
using Market.Lib.Persistence.Database.Map;
namespace Market.Vendas.Model.Mobile {
    [TableAttribute("rota_dia")]
    public class RotaDia {
        [Field(Name="cd_cliente", Domain = typeof(DmInt))]
        public int cd_cliente { get; set; }
        [Field(Name="nr_dia", Domain = typeof(DmInt))]
        public int nr_dia { get; set; }
    }
}
