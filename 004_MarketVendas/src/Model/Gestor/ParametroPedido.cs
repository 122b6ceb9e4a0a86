/*
 * Defines two serializable enums with fixed numeric values; AcaoFaturarPedidoSemSaldo is read
 * during invoicing to decide whether an item rejected for balance stops the order.
 */
using System;
using Market.Lib.Functions;
using Market.Lib.Persistence.Database;
using Market.Lib.Persistence.Database.Engine;

namespace Market.Vendas.Model.Gestor {
    [Serializable]
    public enum AcaoFaturarPedidoSemSaldo {
        PermitirSaldoNegativo = 0,
        FaturarSaldoRestante = 1,
        RetornarParaDispositivo = 2
    }

    [Serializable]
    public enum TipoVendaClienteBloqueado {
        Desabilitado = 0,
        SomenteAVista = 1,
        Normal = 2
    }
}
