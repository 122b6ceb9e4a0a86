/*
 * Maps one installment of an order to pedido_parcela, keyed by order code and installment number.
 * The down-payment flag is held as a character string, and amount and due date are required.
 */
using Market.Lib.Persistence.Database.Map;
using System;

namespace Market.Vendas.Model.Mobile {
    [TableAttribute("pedido_parcela")]
    public class PedidoParcela {
        [Field(Name = "cd_pedido", Domain = typeof(DmInt), IsPK=true)]
        public Pedido Pedido { get; set; }
        [Field(Name = "nr_parcela", Domain = typeof(DmInt), IsPK=true, NotNull=true)]
        public int Nr_Parcela { get; set; }
        [Field(Name = "is_entrada", Domain = typeof(DmChar), NotNull=true)]
        public String IsEntrada { get; set; }        
        [Field(Name = "vl_valor", Domain = typeof(DmFloat), NotNull = true)]
        public float Valor { get; set; }
        [Field(Name = "dt_vcto", Domain = typeof(DmData), NotNull = true)]
        public DateTime Vcto { get; set; }
    }
}
