/*
 * Maps one order line to the pedido_item table through field attributes. The key combines the
 * order code, product number and item type, so a product can appear once per item type in the same
 * order. Quantities, prices, totals and the commission rate are all stored as floats, with
 * separate minimum, original, surcharged and bonus values.
 */
using Market.Lib.Persistence.Database.Map;

namespace Market.Vendas.Model.Mobile {
    [TableAttribute("pedido_item")]
    public class PedidoItem {
        /// <summary>
        /// The order object is stored as the integer column cd_pedido, which is also part of the
        /// key.
        /// </summary>
        [Field(Name = "cd_pedido", Domain = typeof(DmInt), IsPK=true)]
        public Pedido Pedido { get; set; }
        [Field(Name = "nr_produto", Domain = typeof(DmInt), IsPK = true)]
        public int Nr_produto { get; set; }
        /// <summary>
        /// Part of the key and stored as a single character, so the same product can be listed once
        /// for each item type.
        /// </summary>
        [Field(Name = "tp_item", Domain = typeof(DmChar), IsPK = true)]
        public PedidoItemTipo Tp_item { get; set; }
        [Field(Name = "nm_produto", Domain = typeof(DmVarchar60))]
        public string Nm_produto { get; set; }
        [Field(Name = "ds_embalagem", Domain = typeof(DmVarchar10))]        
        public string Ds_embalagem { get; set; }
        [Field(Name = "qt_item", Domain = typeof(DmFloat))]        
        public float Qt_item { get; set; }
        [Field(Name = "vl_item_minimo", Domain = typeof(DmFloat))]        
        public float Vl_item_minimo { get; set; }
        [Field(Name = "vl_original", Domain = typeof(DmFloat))]        
        public float Vl_original { get; set; }
        /// <summary>
        /// The original value with surcharge is stored beside the plain original value, so both can
        /// be read back.
        /// </summary>
        [Field(Name = "vl_original_com_acrescimo", Domain = typeof(DmFloat))]
        public float Vl_original_com_acrescimo { get; set; }
        [Field(Name = "vl_item", Domain = typeof(DmFloat))]        
        public float Vl_item { get; set; }
        [Field(Name = "vl_bonificado", Domain = typeof(DmFloat))]        
        public float Vl_bonificado { get; set; }
        [Field(Name = "vl_total", Domain = typeof(DmFloat))]        
        public float Vl_total { get; set; }
        [Field(Name = "vl_total_bonificado", Domain = typeof(DmFloat))]        
        public float Vl_total_bonificado { get; set; }
        [Field(Name = "pr_comissao", Domain = typeof(DmFloat))]
        public float Pr_comissao { get; set; }
    }
}
