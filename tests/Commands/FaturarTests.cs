/*
 * Tests fat, which turns the orders in a device file into quotations in the back office. Pedidos
 * writes a SQLite file whose parametro table holds a fresh unique key, followed by pedido,
 * pedido_item and pedido_parcela rows. Orcamentos then reads back only the quotations whose
 * ds_palm equals that key, so tests sharing the database never see each other's rows. The cases
 * cover item kinds V, D and B, confirmation by the device depending on its reported version, the
 * stock-shortage parameter, refusal of incomplete orders, and file paths outside the FTP folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace Tests.Commands
{
    /// <summary>fat: the device's orders become quotations in the back office.</summary>
    [Collection("Comandos")]
    public class FaturarTests
    {
        private readonly ComandosFixture f;

        public FaturarTests(ComandosFixture f)
        {
            this.f = f;
        }

        /// <summary>A device orders file: the key in parametro, then rows of pedido, pedido_item and pedido_parcela.</summary>
        private string Pedidos(string nome, string chave, params string[] linhas)
        {
            // The key becomes the only row of parametro; the quotations are later matched to it
            // through ds_palm.
            return f.Arquivo(nome, new[] {
                "create table parametro (ds_chave_unica_movel varchar(100))",
                "create table pedido (cd_pedido integer, cd_cliente integer, nm_cliente varchar(60), cd_plano_pgto integer, ds_obs varchar(500), vl_pedido decimal,"
                + " vl_bonificacao_utilizada decimal, vl_devolucao decimal, ds_preco_acrescimo varchar(60), pr_preco_acrescimo decimal, cd_pauta integer, is_finalizado boolean)",
                "create table pedido_item (cd_pedido integer, nr_produto integer, tp_item char(1), nm_produto varchar(60), ds_embalagem varchar(10), qt_item decimal,"
                + " vl_item_minimo decimal, vl_original decimal, vl_original_com_acrescimo decimal, vl_item decimal, vl_bonificado decimal, vl_total decimal,"
                + " vl_total_bonificado decimal, pr_comissao decimal)",
                "create table pedido_parcela (cd_pedido integer, nr_parcela integer, is_entrada char(1), vl_valor decimal, dt_vcto date)",
                "insert into parametro values ('" + chave + "')" }.Concat(linhas).ToArray());
        }

        private static string Pedido(int cd, int plano, double total, int finalizado = 1, double bonificacao = 0, double devolucao = 0)
        {
            // Every order is for customer 100, with observation "obs N", surcharge "30 DIAS" at
            // 2.5 and pauta 1. finalizado defaults to 1, so only an explicit 0 marks an order
            // unfinished.
            return "insert into pedido values " + ComandosFixture.Valores(cd, 100, "MERCADO BOM PRECO LTDA", plano, "obs " + cd, total, bonificacao, devolucao, "30 DIAS", 2.5, 1, finalizado);
        }

        private static string Item(int cd, int produto, string tipo, double qt, double valor)
        {
            // vl_item_minimo is one below the price, vl_bonificado equals the price only for B
            // items, and vl_total is qt × valor. For example, Item(1, 1001, "V", 2, 25) gives a
            // total of 50, matching "411 50".
            return "insert into pedido_item values " + ComandosFixture.Valores(cd, produto, tipo, "PRODUTO " + produto, "UN", qt, valor - 1, valor, valor, valor, tipo == "B" ? valor : 0, qt * valor, 0, 0);
        }

        private static List<string> Orcamentos(string chave)
        {
            // Each quotation is rendered as "bonificado situacao seller total devolvidos
            // hasBonusLink iItems dReturns pInstalments". The quotations are joined with '|' in
            // cd_orcamento order and split back into a list. An instalment reads as number, entry
            // flag, value, then whether it falls due today. No quotations gives a null aggregate,
            // which becomes an empty list.
            return ((string)ComandosFixture.Pg("select string_agg(o.is_bonificado || ' ' || o.tp_situacao || ' ' || o.cd_base_vendedor || ' ' || o.vl_total::numeric(15,2) || ' ' || coalesce(o.vl_desconto_devolvidos, 0)"
                + " || ' ' || (o.cd_orcamento_bonificacao is not null) || ' i' || (select coalesce(string_agg(i.nr_produto || 'x' || i.qt_item, ',' order by i.nr_item), '') from orcamento.tb_orcamento_item i where i.cd_orcamento = o.cd_orcamento)"
                + " || ' d' || (select coalesce(string_agg(d.nr_produto || 'x' || d.qt_item, ','), '') from orcamento.tb_orcamento_devolucao d where d.cd_orcamento = o.cd_orcamento)"
                + " || ' p' || (select coalesce(string_agg(p.nr_orcamento_parcela || p.is_entrada || p.vl_valor || (p.dt_vcto = current_date), ','), '') from orcamento.tb_orcamento_parcela p where p.cd_orcamento = o.cd_orcamento)"
                + ", '|' order by o.cd_orcamento) from orcamento.tb_orcamento o where o.ds_palm = @p0", chave) ?? "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        [Fact]
        public void FatInvoicesAnOrderWithItemsReturnsEntryInstalmentAndBonus()
        {
            string chave = Guid.NewGuid().ToString("N");
            // Order 1: sold 2×25 and 1×10, one return of 12 and one bonus item of 8. The order
            // total is 60, with bonus 8 and return 12.
            Pedidos("pedidos.db3", chave, Pedido(1, 2, 60, 1, 8, 12), Item(1, 1001, "V", 2, 25), Item(1, 1002, "V", 1, 10), Item(1, 1003, "D", 1, 12), Item(1, 1002, "B", 1, 8));
            List<string> r;
            using (Movel m = f.Login())
                r = m.Comando("fat pedidos.db3 1", "390");
            Assert.Equal(new[] { "300 Iniciando faturamento", "310 Faturando pedido: 1 => MERCADO BOM PRECO LTDA - " + 60f.ToString("R$ ##,##0.00"),
                "411 50", "411 100", "411 100", "411 OK", "411 OK", "320 1 Pedido confirmado", "390 Final do faturamento" }, r);
            // The main quotation keeps the two sold items, lists 1003 as a return and records
            // 12.00 as vl_desconto_devolvidos. With no pedido_parcela rows it gets one entry
            // instalment of 60.00 due today. The bonus item forms a second quotation flagged S,
            // totalling 8.00, with cd_orcamento_bonificacao set.
            Assert.Equal(new[] {
                "N F 10 60.00 12.00 false i1001x2.000,1002x1.000 d1003x1.000 p1S60.00true",
                "S F 10 8.00 0.00 true i1002x1.000 d p" }, Orcamentos(chave));
            // A copy of the orders file is expected under the seller's Pedido folder.
            Assert.NotEmpty(Directory.GetFiles(f.PastaUsuario + @"Pedido\", "*.db3"));
        }

        [Fact]
        public void ConfirmationFromTheDeviceCommitsElseRollback()
        {
            string chave = Guid.NewGuid().ToString("N");
            // Two non-entry instalments of 10 and 15, due in later years, come through as they are
            // rather than as one entry instalment due today.
            Pedidos("conf.db3", chave, Pedido(1, 2, 25, 1), Item(1, 1001, "V", 1, 25), "insert into pedido_parcela values (1, 1, 'N', 10, '2030-01-10'), (1, 2, 'N', 15, '2030-02-10')");
            using (ZipArchive zip = ZipFile.Open(Path.Combine(f.PastaFtp, "conf.zip"), ZipArchiveMode.Create))
                zip.CreateEntryFromFile(Path.Combine(f.PastaFtp, "conf.db3"), "conf_z.db3");
            using (Movel m = f.Login())
            {
                // At VERSION_CODE 52, fat waits after 320 for the device's answer, and 321 commits
                // the quotation with the reply 329 OK.
                m.Comando("movel_info ID=c1 VERSION_CODE=52", "190");
                Assert.Equal("320 1 Pedido confirmado", m.Comando("fat conf.zip 1", "320").Last());
                Assert.Equal(new[] { "329 OK", "390 Final do faturamento" }, m.Comando("321", "390"));
                Assert.Equal(new[] { "N F 10 25.00 0.00 false i1001x1.000 d p1N10.00false,2N15.00false" }, Orcamentos(chave));

                // Below 52 no "329"; any other reply rolls the quotation back.
                m.Comando("movel_info ID=c1 VERSION_CODE=41", "190");
                // Moves the committed quotation off the key, so the empty check below sees only
                // the second attempt.
                ComandosFixture.Pg("update orcamento.tb_orcamento set ds_palm = 'antigo' where ds_palm = @p0", chave);
                m.Comando("fat conf.zip 1", "320");
                // 322 is not a commit, so the quotation is rolled back and 330 and 1500 are
                // reported.
                Assert.Equal(new[] { "330 1 Erro ao faturar pedido", "1500 Erro ao faturar pedido" }, m.Comando("322", "390").Take(2));
                Assert.Empty(Orcamentos(chave));
            }
            Assert.True(File.Exists(Path.Combine(f.PastaFtp, "conf_z.db3")));
        }

        [Fact]
        public void StockShortReturnsToTheDeviceOnlyWhenTheParameterSaysSo()
        {
            string chave = Guid.NewGuid().ToString("N");
            // Five units of 1003, which the 1501 reply shows to be more than the stock available.
            Pedidos("saldo.db3", chave, Pedido(1, 2, 50, 1), Item(1, 1003, "V", 5, 10));
            try
            {
                using (Movel m = f.Login())
                {
                    // With the parameter at 2, the value restored in finally, the order is refused
                    // and nothing is stored.
                    List<string> r = m.Comando("fat saldo.db3 1", "390");
                    Assert.Contains("1501 Saldo insuficiente para o item: 1003 - PRODUTO 1003 - Pedido 1", r);
                    Assert.Contains("330 1 Erro ao faturar pedido", r);
                    Assert.Empty(Orcamentos(chave));

                    // At 0 the same order is invoiced despite the shortage.
                    ComandosFixture.Parametro("MOVEL_TP_ACAO_FATURAR_PEDIDO_SEM_SALDO", "0");
                    r = m.Comando("fat saldo.db3 1", "390");
                    Assert.DoesNotContain(r, l => l.StartsWith("1501") || l.StartsWith("330"));
                    Assert.Equal(new[] { "N F 10 50.00 0.00 false i1003x5.000 d p1S50.00true" }, Orcamentos(chave));
                }
            }
            finally
            {
                ComandosFixture.Parametro("MOVEL_TP_ACAO_FATURAR_PEDIDO_SEM_SALDO", "2");
            }
        }

        [Fact]
        public void FatRefusesIncompleteOrdersAndInvoicesTheRest()
        {
            string chave = Guid.NewGuid().ToString("N");
            // Order 2 is unfinished, 3 has plan 0, 4 has total 0, 5 has no items, "abc" is not a
            // number and 7 is absent from the file. Only order 6 is valid.
            Pedidos("varios.db3", chave, Pedido(2, 2, 10, 0), Item(2, 1001, "V", 1, 10), Pedido(3, 0, 10), Item(3, 1001, "V", 1, 10),
                Pedido(4, 2, 0), Item(4, 1001, "V", 1, 10), Pedido(5, 2, 10), Pedido(6, 1, 10), Item(6, 1002, "V", 1, 10));
            string texto;
            using (Movel m = f.Login())
                texto = string.Join("\n", m.Comando("fat varios.db3 2 3 4 5 abc 6 7", "390"));
            Assert.Contains("O pedido 2 não foi finalizado no dispositivo móvel!", texto);
            Assert.Contains("Plano de pagamento não informado para o pedido 3!", texto);
            Assert.Contains("Pedido 4 está com valor total igual a 0!", texto);
            Assert.Contains("Nenhum item encontrado para o pedido 5", texto);
            Assert.Contains("1500 Não conseguiu converter o parâmetro 'abc' para número", texto);
            Assert.Contains("Pedido número 7 não encontrado no arquivo passado pelo vendedor", texto);
            // Exactly four 330 lines are expected among the six refusals.
            Assert.Equal(4, texto.Split('\n').Count(l => l.StartsWith("330 ")));
            Assert.Contains("320 6 Pedido confirmado", texto);
            // Only order 6 became a quotation.
            Assert.Equal(new[] { "N F 10 10.00 0.00 false i1002x1.000 d p1S10.00true" }, Orcamentos(chave));
        }

        [Fact]
        public void FatRefusesMissingFilesAndFilesOutsideTheFolder()
        {
            // Pasta is the parent of PastaFtp, so "../fora.db3" names an existing file outside the
            // FTP folder.
            File.WriteAllText(Path.Combine(f.Pasta, "fora.db3"), "");
            using (ZipArchive zip = ZipFile.Open(Path.Combine(f.PastaFtp, "mau.zip"), ZipArchiveMode.Create))
            {
                // The valid entry comes first, yet neither bom.db3 nor mau.db3 may be written, so
                // the test expects the bad entry to stop the whole zip.
                zip.CreateEntry("bom.db3");
                zip.CreateEntry("../mau.db3");
            }
            using (Movel m = f.Login())
            {
                Assert.Contains("Arquivo de pedido não encontrado na pasta do FTP: ", string.Join("\n", m.Comando("fat nada.db3 1", "390")));
                Assert.Contains("Arquivo de pedido fora da pasta do FTP: ", string.Join("\n", m.Comando("fat ../fora.db3 1", "390")));
                Assert.Contains("Entrada do zip fora da pasta do FTP: ../mau.db3", string.Join("\n", m.Comando("fat mau.zip 1", "390")));
                // Sent with no arguments at all.
                Assert.Contains("1500 Nenhum parâmetro de entrada informado", string.Join("\n", m.Comando("fat", "390")));
            }
            Assert.False(File.Exists(Path.Combine(f.PastaFtp, "bom.db3")));
            Assert.False(File.Exists(Path.Combine(f.Pasta, "mau.db3")));
        }
    }
}
