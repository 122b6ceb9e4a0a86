/*
 * Maps the class onto table cliente_pre through the mapping attributes. TableAttribute names the
 * table, and each Field gives one property its column name and a Domain type. Unlike Pedido, no
 * property here is marked IsPK, and there are no FieldDetail lists.
 */
using Market.Lib.Persistence.Database.Map;

namespace Market.Vendas.Model.Mobile {
    [TableAttribute("cliente_pre")]
    public class ClientePre {
        [Field(Name = "nr_cpf_cnpj", Domain = typeof(DmVarchar20))]
        public string Nr_cpf_cnpj { get; set; }
        [Field(Name = "nm_base", Domain = typeof(DmNome))]
        public string Nm_base { get; set; }
        [Field(Name = "nm_fantasia", Domain = typeof(DmNome))]
        public string Nm_fantasia { get; set; }
        [Field(Name = "nr_rg_ie", Domain = typeof(DmVarchar20))]
        public string Nr_rg_ie { get; set; }
        [Field(Name = "nr_fone", Domain = typeof(DmVarchar20))]
        public string Nr_fone { get; set; }
        [Field(Name = "ds_email", Domain = typeof(DmVarchar100))]
        public string Ds_email { get; set; }
        /// <summary>
        /// Vl_limite is a float with domain DmValor, while Pedido's value columns use DmFloat;
        /// either way the property holds single precision.
        /// </summary>
        [Field(Name = "vl_limite", Domain = typeof(DmValor))]
        public float Vl_limite { get; set; }
        [Field(Name = "nr_cep", Domain = typeof(DmVarchar10))]
        public string Nr_cep { get; set; }
        [Field(Name = "ds_logradouro_tipo", Domain = typeof(DmVarchar30))]
        public string Ds_logradouro_tipo { get; set; }
        [Field(Name = "nm_logradouro", Domain = typeof(DmNome))]
        public string Nm_logradouro { get; set; }
        /// <summary>
        /// Nr_endereco is an int, so it holds only a number, and a new ClientePre starts with 0
        /// rather than null.
        /// </summary>
        [Field(Name = "nr_endereco", Domain = typeof(DmInt))]
        public int Nr_endereco { get; set; }
        [Field(Name = "nm_bairro", Domain = typeof(DmNome))]
        public string Nm_bairro { get; set; }
        /// <summary>
        /// Both the city code and the city name are columns of this same row.
        /// </summary>
        [Field(Name = "cd_cidade", Domain = typeof(DmCodigo))]
        public int Cd_cidade { get; set; }
        [Field(Name = "nm_cidade", Domain = typeof(DmNome))]
        public string Nm_cidade { get; set; }
        [Field(Name = "ds_obs", Domain = typeof(DmVarchar60))]
        public string Ds_obs { get; set; }
        /// <summary>
        /// Cd_plano_pgto here uses DmCodigo, whereas the column of the same name in Pedido uses
        /// DmInt.
        /// </summary>
        [Field(Name = "cd_plano_pgto", Domain = typeof(DmCodigo))]
        public int Cd_plano_pgto { get; set; }
    }
}
