using Market.Lib.Functions;
using Market.Lib.Persistence.XML;

namespace Market.Vendas.Model {
    /// <summary>
    /// Local settings of the server, read from MarketVendasServerConfig.xml beside the exe. The
    /// constructor holds the defaults, so an element missing from the file keeps its default.
    /// </summary>
    public class ConfiguracaoXML {
        public class DatabaseXML {
            /// <summary>
            /// File of the server's own SQLite database (tables configuracao and usuario).
            /// </summary>
            public string Path { get; set; }
        }

        public DatabaseXML Database { get; set; }

        public ConfiguracaoXML() {
            Database = new DatabaseXML();
            Database.Path = Util.AppDir + "MarketVendasServer.db3";
        }

        public static ConfiguracaoXML Load(string file) {
            return XMLSerializer.Deserialize<ConfiguracaoXML>(file);
        }

        public static ConfiguracaoXML Default() {
            return new ConfiguracaoXML();
        }
    }
}
