namespace Market.Vendas.Model {
    /// <summary>
    /// One device as last reported by the movel_info command.
    /// </summary>
    public class MovelInfo {
        public string Id { get; set; }
        public string IdTeste { get; set; }
        public string UltimoAcesso { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
    }
}
