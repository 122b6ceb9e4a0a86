/*
 * Exercises DatabaseLoader against the seeded sales tables on both SQLite and PostgreSQL, checking
 * how mapped objects are filled from rows. Each test opens an OrmDb, calls SeedSales, then loads
 * Venda, Vendedor and Rota objects in several ways: by key, by other filled fields, by raw SQL, or
 * by where and order text. The assertions cover columns, lookups, detail lists, enum and boolean
 * conversion, and what comes back when no row matches. The class joins the non-parallel Orm
 * collection because one test switches a global MarketLibraryParams flag, which every load in the
 * process would see.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Market.Lib;
using Market.Lib.Persistence.Database.Engine;
using Xunit;

namespace Tests.Orm
{
    [Collection("Orm")]
    public class DatabaseLoaderTests
    {
        /// <summary>
        /// Each InlineData runs the test once per backend, so these assertions pin behaviour that
        /// SQLite and PostgreSQL must share.
        /// </summary>
        [Theory, InlineData("sqlite"), InlineData("pg")]
        public void LoadByKeyFillsColumnsDetailsEnumsAndBooleans(string kind)
        {
            using (OrmDb db = new OrmDb(kind))
            {
                db.SeedSales();
                Venda venda = new Venda() { Cd_venda = 1 };
                // The true argument loads by primary key: only Cd_venda is set, and Load returns
                // true because a row matched.
                Assert.True(DatabaseLoader.Load(venda, true, db.Conn));

                Assert.Equal("Caio", venda.Nm_cliente);
                // The row holds 'S' in the char(1) DmBoolean column and the loader turns it into
                // true; sale 2 holds 'N', which becomes false.
                Assert.True(venda.Is_finalizado);
                // 12.5 is exact in binary, so the float comparison needs no tolerance.
                Assert.Equal(12.5f, venda.Vl_venda);
                Assert.Equal(new DateTime(2024, 1, 31), venda.Dt_venda);
                // The seller column gives a new object that carries only the key.
                Assert.Equal(7, venda.Vendedor.Cd_vendedor);
                // The name stays null because a plain Load does not fill lookups; LoadLookups does
                // that in the next test.
                Assert.Null(venda.Vendedor.Nm_vendedor);

                // A List<T> detail and a List<T> subclass, each row pointing back at the master.
                Assert.Equal(new[] { TipoItem.Venda, TipoItem.Devolucao, TipoItem.Bonificacao, TipoItem.Brinde },
                             venda.Itens.OrderBy(i => i.Nr_item).Select(i => i.Tp_item).ToArray());
                Assert.Equal(2.5, venda.Itens.Single(i => i.Nr_item == 1).Qt_item);
                Assert.All(venda.Itens, i => Assert.Same(venda, i.Venda));
                // The loader builds the declared List subclass rather than a plain
                // List<VendaParcela>.
                Assert.IsType<Parcelas>(venda.Parcelas);
                Assert.Equal(new[] { 1, 2 }, venda.Parcelas.Select(p => p.Nr_parcela).OrderBy(n => n));
                Assert.All(venda.Parcelas, p => Assert.Same(venda, p.Venda));

                // 'N', no seller, and no detail rows: the details are null, not empty lists.
                Venda outra = new Venda() { Cd_venda = 2 };
                Assert.True(DatabaseLoader.Load(outra, true, db.Conn));
                Assert.False(outra.Is_finalizado);
                Assert.Null(outra.Vendedor);
                Assert.Null(outra.Itens);
                Assert.Null(outra.Parcelas);

                // A key with no row makes Load return false instead of throwing.
                Assert.False(DatabaseLoader.Load(new Venda() { Cd_venda = 99 }, true, db.Conn));
            }
        }

        [Theory, InlineData("sqlite"), InlineData("pg")]
        public void LoadByOtherFieldsAndLookups(string kind)
        {
            using (OrmDb db = new OrmDb(kind))
            {
                db.SeedSales();
                // Only the non-null fields filter; an empty string is left out as a partial key.
                Vendedor bia = new Vendedor() { Nm_vendedor = "Bia" };
                // With false, the loader matches on the filled name instead of the key; the int?
                // key stays null and is not used as a filter.
                Assert.True(DatabaseLoader.Load(bia, false, db.Conn));
                Assert.Equal(8, bia.Cd_vendedor);

                Venda venda = new Venda() { Cd_venda = 1 };
                // With LoadDetails off, neither detail list is read, so both stay null.
                DatabaseLoader.Load(venda, true, db.Conn, new LoaderParams() { LoadDetails = false });
                Assert.Null(venda.Itens);
                // LoadLookups uses the key already placed in Vendedor to read that seller's other
                // columns.
                DatabaseLoader.LoadLookups(venda, db.Conn);
                Assert.Equal("Ana", venda.Vendedor.Nm_vendedor);

                // A filter object gives a list of every matching row; here one seller matches.
                List<Vendedor> porFiltro = DatabaseLoader.LoadAll<Vendedor>(new Vendedor() { Nm_vendedor = "Ana" }, false, db.Conn);
                Assert.Equal(7, porFiltro.Single().Cd_vendedor);
                Assert.Equal("Bia", DatabaseLoader.LoadFirst<Vendedor>(new Vendedor() { Cd_vendedor = 8 }, true, db.Conn).Nm_vendedor);
            }
        }

        [Theory, InlineData("sqlite"), InlineData("pg")]
        public void LoadAllAndLoadFirst(string kind)
        {
            using (OrmDb db = new OrmDb(kind))
            {
                db.SeedSales();
                // A class without primary key loads by SQL with details on (as the device's rota_dia).
                List<Rota> rotas = DatabaseLoader.LoadAll<Rota>("select * from " + db.Table(typeof(Rota)) + " order by nr_dia", db.Conn);
                Assert.Equal(new[] { 11, 10 }, rotas.Select(r => r.Cd_cliente));
                // The untyped overload returns plain objects; ordering by the first column,
                // cd_cliente, gives 10 then 11.
                Assert.Equal(new[] { 10, 11 }, DatabaseLoader.LoadAll("select * from " + db.Table(typeof(Rota)) + " order by 1", typeof(Rota), db.Conn).Cast<Rota>().Select(r => r.Cd_cliente));

                // Both seeded sales exceed 10, at 12.5 and 30, so the descending client-name order
                // alone decides which comes first.
                List<object> vendas = DatabaseLoader.LoadAll(typeof(Venda), db.Conn, "vl_venda > 10", "", "nm_cliente desc");
                Assert.Equal(new[] { "Davi", "Caio" }, vendas.Cast<Venda>().Select(v => v.Nm_cliente));

                // With no filter, every seller row is loaded.
                Assert.Equal(2, DatabaseLoader.LoadAll<Vendedor>(db.Conn).Count);
                Assert.Equal("Ana", DatabaseLoader.LoadFirst<Vendedor>("select * from " + db.Table(typeof(Vendedor)) + " order by 1", db.Conn).Nm_vendedor);
                Assert.NotNull(DatabaseLoader.LoadFirst<Vendedor>(db.Conn));

                db.Exec("delete from " + db.Table(typeof(Vendedor)));
                // An empty table gives null from LoadAll and LoadFirst, not an empty list or a
                // default object.
                Assert.Null(DatabaseLoader.LoadAll<Vendedor>(db.Conn));
                Assert.Null(DatabaseLoader.LoadFirst<Vendedor>(db.Conn));
            }
        }

        [Fact]
        public void DescriptionCheckWhenRequired()
        {
            using (OrmDb db = new OrmDb("sqlite"))
            {
                db.SeedSales();
                // The flag is global, so the finally block restores it even when an assertion
                // fails.
                MarketLibraryParams.ValidateFieldDescriptionRequired = true;
                try
                {
                    // Venda describes every field; VendaItem (its detail) does not; lookups are exempt.
                    Venda venda = new Venda() { Cd_venda = 1 };
                    // With details off, only Venda's own fields are checked, and each of them has
                    // a Description.
                    Assert.True(DatabaseLoader.Load(venda, true, db.Conn, new LoaderParams() { LoadDetails = false }));
                    DatabaseLoader.LoadLookups(venda, db.Conn);
                    Assert.Equal("Ana", venda.Vendedor.Nm_vendedor);
                    // A full load reaches VendaItem, whose fields have no Description, so it
                    // throws; the message may sit on an inner exception, hence the fallback.
                    Exception ex = Assert.ThrowsAny<Exception>(() => DatabaseLoader.Load(new Venda() { Cd_venda = 1 }, true, db.Conn));
                    Assert.Contains("Field.Description", (ex.InnerException ?? ex).Message);
                    Assert.Contains(typeof(VendaItem).ToString(), (ex.InnerException ?? ex).Message);
                }
                finally
                {
                    MarketLibraryParams.ValidateFieldDescriptionRequired = false;
                }
            }
        }
    }
}
