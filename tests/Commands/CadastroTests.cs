/*
 * Runs cliente_pre, rota_dia, relatorio_vendedor and relatorio_cliente_historico over a logged-in
 * device connection from the shared ComandosFixture. It checks both the reply lines and the rows
 * left in the back-office database. Device files are SQLite databases written into the FTP folder
 * by Arquivo, and stored results are read back with Pg. The expected values assume seller 10,
 * which the fixture gives user movel10, and customer 100 "MERCADO BOM PRECO LTDA" already present
 * in the loaded database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests.Commands
{
    /// <summary>cliente_pre, rota_dia and the two reports.</summary>
    [Collection("Comandos")]
    public class CadastroTests
    {
        private readonly ComandosFixture f;

        public CadastroTests(ComandosFixture f)
        {
            this.f = f;
        }

        private string ClientesPre(string nome, params object[][] clientes)
        {
            // Each entry supplies the CPF/CNPJ, the name and is_liberado. Every other column gets
            // the same fixed value, for example limit 1500, payment plan 2 and city code 2 named
            // SUMARE.
            return f.Arquivo(nome, new[] { "create table cliente_pre (nr_cpf_cnpj varchar(20), nm_base varchar(60), nm_fantasia varchar(60), nr_rg_ie varchar(20),"
                + " nr_fone varchar(20), ds_email varchar(100), vl_limite decimal, nr_cep varchar(10), ds_logradouro_tipo varchar(30), nm_logradouro varchar(60),"
                + " nr_endereco integer, nm_bairro varchar(60), cd_cidade integer, nm_cidade varchar(60), ds_obs varchar(60), cd_plano_pgto integer, is_liberado integer)" }
                .Concat(clientes.Select(c => "insert into cliente_pre values " + ComandosFixture.Valores(c[0], c[1], "FANTASIA", "123", "(19) 9999-0000", "a@b.com", 1500,
                    "13000000", "RUA", "RUA NOVA", 10, "CENTRO", 2, "SUMARE", "obs", 2, c[2]))).ToArray());
        }

        [Fact]
        public void ClientePreRegistersByTheParameterAndPassesRefusalsOn()
        {
            // Three cases: a released new customer, a CNPJ the back office already holds (refused
            // with 580), and an unreleased row (is_liberado 0). The unreleased row gets no reply
            // line at all.
            ClientesPre("pre.db3", new object[] { "11122233344", "CLIENTE PRE", 1 }, new object[] { "12345678000190", "REPETIDO", 1 }, new object[] { "99988877766", "NAO LIBERADO", 0 });
            ClientesPre("completo.db3", new object[] { "55566677788", "CLIENTE COMPLETO", 1 });
            try
            {
                using (Movel m = f.Login())
                {
                    // Both the stored and the refused CPF/CNPJ are echoed with 550, and 590 closes
                    // the reply.
                    Assert.Equal(new[] { "cliente_pre Iniciando pré cadastro de cliente", "520 Pré cadastro realizado: CLIENTE PRE", "550 11122233344",
                        "580 CPF/CNPJ 12345678000190 já cadastrado.", "550 12345678000190", "590 Final do pré cadastro de cliente" }, m.Comando("cliente_pre pre.db3", "590"));
                    // string_agg over both CPFs yields only one row, so the unreleased customer
                    // was not stored. Seller 10 comes from the login, and the limit 1500 is stored
                    // as 1500.00.
                    Assert.Equal("CLIENTE PRE 10 2 1500.00", ComandosFixture.Pg("select string_agg(nm_base || ' ' || cd_base_vendedor || ' ' || cd_plano_pgto || ' ' || vl_limite, ',')"
                        + " from cadastro.tb_cliente_pre where nr_cpf_cnpj in ('11122233344', '99988877766')"));
                    // With the parameter at N the customer is only pre-registered, with no tb_base
                    // row yet.
                    Assert.Null(ComandosFixture.Pg("select cd_base from cadastro.tb_base where nr_cpf_cnpj = '11122233344'"));

                    // With MOVEL_IS_DESABILITAR_PRE_CADASTRO set to S, the same command registers
                    // the customer fully.
                    ComandosFixture.Parametro("MOVEL_IS_DESABILITAR_PRE_CADASTRO", "S");
                    Assert.Contains("520 Pré cadastro realizado: CLIENTE COMPLETO", m.Comando("cliente_pre completo.db3", "590"));
                }
                // The full registration holds the base, the client link to seller 10, the city
                // SUMARE, the phone and payment plan 2. No pre-registration row is left behind.
                Assert.Equal("CLIENTE COMPLETO 10 SUMARE (19) 9999-0000 2", ComandosFixture.Pg("select b.nm_base || ' ' || c.cd_base_vendedor || ' ' || cadastro.fn_get_nm_cidade(b.cd_cidade)"
                    + " || ' ' || cadastro.fn_get_fone(b.cd_base) || ' ' || (select string_agg(p.nr_plano_pgto::text, ',') from cadastro.tb_cliente_plano_pgto p where p.cd_base_cliente = b.cd_base)"
                    + " from cadastro.tb_base b join cadastro.tb_cliente c on c.cd_base_cliente = b.cd_base where b.nr_cpf_cnpj = '55566677788'"));
                Assert.Null(ComandosFixture.Pg("select nm_base from cadastro.tb_cliente_pre where nr_cpf_cnpj = '55566677788'"));
            }
            finally
            {
                // Restores N so later tests in the collection see the default behaviour.
                ComandosFixture.Parametro("MOVEL_IS_DESABILITAR_PRE_CADASTRO", "N");
            }
        }

        [Fact]
        public void RotaDiaStoresTheRoutesOfTheSeller()
        {
            // Rows are inserted as (102, 5) then (101, 1), yet the reply lists "1-101" before
            // "5-102", as day-customer pairs.
            f.Arquivo("rota.db3", "create table rota_dia (cd_cliente integer, nr_dia integer)", "insert into rota_dia values (102, 5), (101, 1)");
            using (Movel m = f.Login())
                Assert.Equal(new[] { "Iniciando sincronização de rota dia", "650 1-101", "650 5-102", "690 Final da sincronização de rota diária" }, m.Comando("rota_dia rota.db3", "690"));
            // A count of 2 shows both pairs were stored for seller 10.
            Assert.Equal(2L, ComandosFixture.Pg("select count(*) from cadastro.tb_vendedor_rota_dia where cd_base_vendedor = 10 and (cd_base_cliente, nr_dia) in ((101, 1), (102, 5))"));
        }

        [Fact]
        public void RelatorioVendedorSumsTheMonthOfTheSeller()
        {
            // The current month is requested, so the ROW date is agora in MM/yyyy. FOOTER values
            // use the current culture's n2 format, while ROW values are fixed with a dot decimal.
            DateTime agora = DateTime.Now;
            using (Movel m = f.Login())
            {
                Assert.Equal(new[] { "Iniciando sincronização de relatorio_vendedor", "700 COLUMN;Nm.Cliente;Data;Vl.Custo;Vl.Venda;%Mg.Liq",
                    "ROW;MERCADO BOM PRECO LTDA;" + agora.ToString("MM/yyyy") + ";54.00;78.50;11.03", "FOOTER;" + 54m.ToString("n2") + ";" + 78.5m.ToString("n2") + ";" + 11.03m.ToString("n2"),
                    "", "790 Final na sincronização" }, m.Comando("relatorio_vendedor " + agora.Month + " " + agora.Year, "790"));
                // No rows: the COLUMN line only.
                Assert.Equal(new[] { "700 COLUMN;Nm.Cliente;Data;Vl.Custo;Vl.Venda;%Mg.Liq", "", "790 Final na sincronização" },
                    m.Comando("relatorio_vendedor " + agora.Month + " 2000", "790").Skip(1));
            }
        }

        [Fact]
        public void RelatorioClienteHistoricoListsTheInvoicedItemsFilteredByStore()
        {
            // Both invoiced items of customer 100 fall between the two dates. The first argument
            // filters by store: 0 and 1 return both items, 2 returns none.
            string[] linhas = { "700 COLUMN;COD.BARRAS;DESCRIÇÃO;QTD;VENDA.UNIT;TOT.VENDA", "ROW;7891000100103;ARROZ TIPO 1 5KG;2;25.90;51.80",
                "ROW;7891000200209;FEIJAO CARIOCA 1KG;3;8.90;26.70", "", "790 Final na sincronização" };
            using (Movel m = f.Login())
            {
                // Only this first call compares the opening line; the later calls skip it.
                Assert.Equal(new[] { "Iniciando sincronização de relatorio_cliente_historico" }.Concat(linhas), m.Comando("relatorio_cliente_historico 0 100 2000-01-01 2100-01-01", "790"));
                Assert.Equal(linhas, m.Comando("relatorio_cliente_historico 1 100 2000-01-01 2100-01-01", "790").Skip(1));
                Assert.Equal(new[] { linhas[0], "", linhas[4] }, m.Comando("relatorio_cliente_historico 2 100 2000-01-01 2100-01-01", "790").Skip(1));
            }
        }
    }
}
