using System.Collections.Generic;

namespace Market.Vendas.Model {
    /// <summary>
    /// Devices of one user, kept in movel_info.xml in the user's folder.
    /// </summary>
    public class MovelConfigXML {
        public List<MovelInfo> Key { get; set; }
        public List<MovelInfo> KeyTeste { get; set; }

        public MovelConfigXML() {
            Key = new List<MovelInfo>();
            KeyTeste = new List<MovelInfo>();
        }

        public MovelInfo FindKey(string id) {
            return Key.Find(k => k.Id == id);
        }

        public MovelInfo FindKeyTeste(string id) {
            return KeyTeste.Find(k => k.Id == id);
        }
    }
}
