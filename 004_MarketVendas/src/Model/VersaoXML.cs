namespace Market.Vendas.Model {
    /// <summary>
    /// Content of versao.xml on the update server: the newest server build and the minimum
    /// back-office script it needs.
    /// </summary>
    public class VersaoXML {
        public class ServerXML {
            public int VersionCode { get; set; }
            public string VersionName { get; set; }
            public int ScriptMinimoGestor { get; set; }
        }

        public ServerXML Server { get; set; }

        public VersaoXML() {
            Server = new ServerXML();
        }
    }
}
