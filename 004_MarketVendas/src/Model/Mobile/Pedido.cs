/*
 * Maps table pedido onto Pedido. Every scalar property carries a Field attribute with its column
 * name and Domain. Produtos and Parcelas are marked FieldDetail instead, so they have no column
 * name in pedido.
 */
using Market.Lib.Persistence.Database.Map;
using System.Collections.Generic;

namespace Market.Vendas.Model.Mobile {
    [TableAttribute("pedido")]
    public class Pedido {
        /// <summary>
        /// cd_pedido is the only property in this class with IsPK = true.
        /// </summary>
        [Field(Name = "cd_pedido", Domain = typeof(DmInt), IsPK = true)]
        public int Cd_pedido { get; set; }
        [Field(Name = "cd_cliente", Domain = typeof(DmInt))]
        public int Cd_cliente { get; set; }
        [Field(Name = "nm_cliente", Domain = typeof(DmVarchar60))]
        public string Nm_cliente { get; set; }
        [Field(Name = "cd_plano_pgto", Domain = typeof(DmInt))]
        public int Cd_plano_pgto { get; set; }
        [Field(Name = "ds_obs", Domain = typeof(DmVarchar500))]
        public string Ds_obs { get; set; }
        /// <summary>
        /// The float value properties start at 0 on a new Pedido and keep single precision.
        /// </summary>
        [Field(Name = "vl_pedido", Domain = typeof(DmFloat))]
        public float Vl_pedido { get; set; }
        [Field(Name = "vl_bonificacao_utilizada", Domain = typeof(DmFloat))]
        public float Vl_bonificacao_utilizada { get; set; }
        [Field(Name = "vl_devolucao", Domain = typeof(DmFloat))]
        public float Vl_devolucao { get; set; }
        [Field(Name = "ds_preco_acrescimo", Domain = typeof(DmVarchar60))]
        public string Ds_preco_acrescimo { get; set; }
        [Field(Name = "pr_preco_acrescimo", Domain = typeof(DmPercentual))]
        public float Pr_preco_acrescimo { get; set; }
        [Field(Name = "cd_pauta", Domain = typeof(DmInt))]
        public int Cd_pauta { get; set; }
        /// <summary>
        /// Is_finalizado is a bool with domain DmBooleano, so a new Pedido starts with false.
        /// </summary>
        [Field(Name = "is_finalizado", Domain = typeof(DmBooleano))]
        public bool Is_finalizado { get; set; }
        /// <summary>
        /// The class has no constructor, so Produtos and Parcelas are null on a new Pedido until
        /// they are assigned.
        /// </summary>
        [FieldDetail]
        public List<PedidoItem> Produtos { get; set; }
        [FieldDetail]
        public List<PedidoParcela> Parcelas { get; set; }
    }
}
