/*
 * Checks the SQL text that the ISGDB dialects build for inserts, updates, deletes, where clauses,
 * selects and DDL. Each string is compared character for character and then run on SQLite and
 * PostgreSQL to show it is valid there. Cliente has an AutoIncrement key and domain-typed columns,
 * Produto has plain typed columns, and Pauta reaches Produto through a many-to-many FieldDetail.
 * Expected strings use db.Table, which adds the orm_tst schema only on PostgreSQL, and they
 * include the exact newlines and indentation, so any formatting change in the builders breaks
 * these tests. The last test covers the MException messages for objects without a key, a value or
 * a table annotation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Market.Lib;
using Market.Lib.Persistence.Database.Engine;
using Market.Lib.Persistence.Database.Map;
using Market.Lib.Persistence.Database.SGDB;
using Xunit;

namespace Tests.Orm
{
    [TableAttribute("orm_tst", "cliente")]
    public class Cliente
    {
        /// <summary>
        /// The AutoIncrement key is left out of an insert while it is 0, and returned afterwards.
        /// </summary>
        [Field(Name = "cd_cliente", DataType = DataType.Integer, IsPK = true, AutoIncrement = true)]
        public int Cd_cliente { get; set; }
        [Field(Name = "nm_cliente", Domain = typeof(DmVarchar60))]
        public string Nm_cliente { get; set; }
        [Field(Name = "is_ativo", Domain = typeof(DmBoolean))]
        public bool Is_ativo { get; set; }
        [Field(Name = "dt_cadastro", Domain = typeof(DmData))]
        public DateTime Dt_cadastro { get; set; }
    }

    [TableAttribute("orm_tst", "produto")]
    public class Produto
    {
        [Field(Name = "cd_produto", DataType = DataType.Integer, IsPK = true)]
        public int Cd_produto { get; set; }
        [Field(Name = "nm_produto", DataType = DataType.Varchar, Size = 20)]
        public string Nm_produto { get; set; }
    }

    [TableAttribute("orm_tst", "pauta")]
    public class Pauta
    {
        [Field(Name = "cd_pauta", DataType = DataType.Integer, IsPK = true)]
        public int Cd_pauta { get; set; }
        /// <summary>
        /// ManyToManyTable names the link table, and ManyToOneField pairs its cd_produto with
        /// Produto's, producing the join condition in the select test.
        /// </summary>
        [FieldDetail, ManyToManyTable("orm_tst", "pauta_produto"), ManyToOneField("cd_produto", "cd_produto")]
        public List<Produto> Produtos { get; set; }
    }

    [Collection("Orm")]
    public class SgdbSqlTests
    {
        [Theory, InlineData("sqlite"), InlineData("pg")]
        public void InsertUpdateDeleteTextRunsOnTheDatabase(string kind)
        {
            using (OrmDb db = new OrmDb(kind))
            {
                string t = db.Table(typeof(Cliente));
                Assert.Equal(db.IsPg ? "orm_tst.cliente" : "cliente", t);
                // The table is created by hand with a serial or integer primary key, so the
                // database itself assigns the key on both backends.
                db.Exec($"create table {t}(cd_cliente {(db.IsPg ? "serial" : "integer")} primary key, nm_cliente varchar(60), is_ativo char(1), dt_cadastro date)");

                // The AutoIncrement key is left out while 0 and comes back through returning.
                Cliente cliente = new Cliente() { Nm_cliente = "D'Ana", Is_ativo = true, Dt_cadastro = new DateTime(2024, 1, 31) };
                bool returning;
                string insert = db.Sql.GetDML_Insert(cliente, out returning);
                Assert.True(returning);
                // The apostrophe is doubled, true becomes 'S', and the date is written as
                // year-month-day text.
                Assert.Equal($"insert into {t}(nm_cliente, is_ativo, dt_cadastro)\nvalues('D''Ana', 'S', '2024-01-31')\nreturning cd_cliente;", insert);
                using (IDataReader reader = db.Conn.ExecuteReader(insert))
                {
                    Assert.True(reader.Read());
                    // Convert.ToInt32 accepts whichever integer type each provider returns for the
                    // key.
                    cliente.Cd_cliente = Convert.ToInt32(reader[0]);
                }
                Assert.Equal(1, cliente.Cd_cliente);
                cliente.Cd_cliente = 2;
                // Once the key is non-zero, the insert includes it.
                Assert.Equal($"insert into {t}(cd_cliente, nm_cliente, is_ativo, dt_cadastro)\nvalues(2, 'D''Ana', 'S', '2024-01-31')\nreturning cd_cliente;", db.Sql.GetDML_Insert(cliente, out returning));

                // Update of every field, then of only the fields changed against the old object.
                cliente.Cd_cliente = 1;
                cliente.Is_ativo = false;
                // Without an old object, every field is set, the key included, and the where
                // clause uses the key.
                string update = db.Sql.GetDML_Update(cliente);
                Assert.Equal($"update {t}\nset\n  cd_cliente = 1,\n  nm_cliente = 'D''Ana',\n  is_ativo = 'N',\n  dt_cadastro = '2024-01-31'\nwhere cd_cliente = 1;", update);
                Assert.Equal(1, db.Conn.ExecuteNonQuery(update));

                Cliente old = new Cliente() { Cd_cliente = 1 };
                Assert.True(DatabaseLoader.Load(old, true, db.Conn));
                Assert.False(old.Is_ativo);
                // When the old object equals the new one in every field, there is nothing to
                // update and the result is null.
                Assert.Null(db.Sql.GetDML_Update(cliente, old));
                Cliente changed = new Cliente() { Cd_cliente = 1, Nm_cliente = "Bia", Is_ativo = false, Dt_cadastro = old.Dt_cadastro };
                update = db.Sql.GetDML_Update(changed, old);
                // Against the old object, only the changed name is set.
                Assert.Equal($"update {t}\nset\n  nm_cliente = 'Bia'\nwhere cd_cliente = 1;", update);
                db.Exec(update);
                Assert.Equal("Bia", DatabaseLoader.LoadFirst<Cliente>(db.Conn).Nm_cliente);

                string delete = db.Sql.GetDML_Delete(changed);
                // A delete filters on the key alone.
                Assert.Equal($"delete from {t}\nwhere cd_cliente = 1;", delete);
                Assert.Equal(1, db.Conn.ExecuteNonQuery(delete));
                Assert.False(DatabaseLoader.Load(new Cliente() { Cd_cliente = 1 }, true, db.Conn));
            }
        }

        [Theory, InlineData("sqlite"), InlineData("pg")]
        public void WhereAndSelectText(string kind)
        {
            using (OrmDb db = new OrmDb(kind))
            {
                db.SeedSales();
                string v = db.Table(typeof(Vendedor));
                // With false, the where clause uses the filled fields, each prefixed with the
                // alias passed as the third argument.
                Assert.Equal("s.nm_vendedor = 'Ana'", db.Sql.GetDML_Where(new Vendedor() { Nm_vendedor = "Ana" }, false, "s"));
                // The empty name is skipped, leaving only the key.
                Assert.Equal("cd_vendedor = 7", db.Sql.GetDML_Where(new Vendedor() { Cd_vendedor = 7, Nm_vendedor = "" }, false));

                string select = db.Sql.GetSelect(typeof(Vendedor), new SelectParams() { Where = "nm_vendedor like 'A%'", OrderBy = "1" });
                // Each clause ends with a newline, including the last one.
                Assert.Equal($"select *\nfrom {v}\nwhere nm_vendedor like 'A%'\norder by 1\n", select);
                Assert.Equal(7, DatabaseLoader.LoadFirst<Vendedor>(select, db.Conn).Cd_vendedor);
                select = db.Sql.GetSelect(new Vendedor() { Cd_vendedor = 8 }, new SelectParams() { Where = "nm_vendedor is not null" });
                // The object's key and the extra where text are joined with "and".
                Assert.Equal($"select *\nfrom {v}\nwhere cd_vendedor = 8 and nm_vendedor is not null\n", select);
                Assert.Equal("Bia", DatabaseLoader.LoadFirst<Vendedor>(select, db.Conn).Nm_vendedor);

                // Through a many-to-many FieldDetail: the link table joined to the detail table.
                db.Create(typeof(Produto));
                string link = db.IsPg ? "orm_tst.pauta_produto" : "pauta_produto";
                db.Exec($"create table {link}(cd_pauta integer, cd_produto integer)",
                        $"insert into {db.Table(typeof(Produto))} values (1, 'Arroz'), (2, 'Feijao'), (3, 'Sal')",
                        $"insert into {link} values (1, 1), (1, 3), (2, 2)");
                // Pauta has a single FieldDetail, which drives the join.
                FieldDetail detail = DatabaseUtils.GetFields<FieldDetail>(new Pauta()).Keys.Single();
                // With a FieldDetail, the link table is aliased tl and the detail table tr, and
                // the where and order texts must use those aliases.
                select = db.Sql.GetSelect(typeof(Produto), new SelectParams() { FieldDetail = detail, Where = "tl.cd_pauta = 1", OrderBy = "tr.cd_produto" });
                Assert.Equal($"select tr.*\nfrom {link} tl\n      join {db.Table(typeof(Produto))} tr\n        on tl.cd_produto = tr.cd_produto\nwhere tl.cd_pauta = 1\norder by tr.cd_produto\n", select);
                // Pauta 1 links products 1 and 3, so only those two rows come back.
                Assert.Equal(new[] { "Arroz", "Sal" }, DatabaseLoader.LoadAll<Produto>(select, db.Conn).Select(p => p.Nm_produto));
            }
        }

        [Theory, InlineData("sqlite"), InlineData("pg")]
        public void CreateSchemaDomainAndTableText(string kind)
        {
            using (OrmDb db = new OrmDb(kind))
            {
                string s = db.IsPg ? "orm_tst." : "";
                // SQLite has no schemas; the PostgreSQL schema was created from this text by OrmDb.
                Assert.Equal(db.IsPg ? "create schema orm_tst;" : null, db.Sql.GetSQL_CreateSchema(typeof(Cliente)));
                // For the public schema the method returns null on both backends.
                Assert.Null(db.Sql.GetSQL_CreateSchema("public"));
                // The domain text is the same for both dialects, but Create runs it only on
                // PostgreSQL.
                Assert.Equal("create Domain DmVarchar60 varchar(60)", db.Sql.GetSQL_CreateDomain(DatabaseUtils.GetDomain(typeof(DmVarchar60))));
                Assert.Equal("create Domain DmBoolean char(1)", db.Sql.GetSQL_CreateDomain(DatabaseUtils.GetDomain(typeof(DmBoolean))));
                Assert.Equal($"create table {s}vendedor(\n  cd_vendedor integer not null not null,\n  nm_vendedor varchar(40)\n)", db.Sql.GetSQL_CreateTable(typeof(Vendedor)));
                // Domain-typed columns name the domain in the DDL, and key columns are marked not
                // null.
                Assert.Equal($"create table {s}venda_item(\n  cd_venda DmInt not null,\n  nr_item DmInt not null,\n  tp_item DmChar not null,\n  qt_item DmFloat\n)", db.Sql.GetSQL_CreateTable(typeof(VendaItem)));
                // The same DmFloat domain gives a different base type in each dialect.
                Assert.Equal(db.IsPg ? "numeric" : "double precision", db.Sql.GetSQLPart_CreateObjectDataType(DatabaseUtils.GetDomain(typeof(DmFloat))));

                // The domains (PostgreSQL) and tables are run on the database.
                db.Create(typeof(Vendedor), typeof(VendaItem));
                db.Exec($"insert into {s}venda_item values (1, 1, 'V', 2.5)", $"insert into {s}vendedor values (1, 'Ana')");
                Assert.Equal(2.5, DatabaseLoader.LoadFirst<VendaItem>(db.Conn).Qt_item);
                if (db.IsPg)
                {
                    // GetTables is checked only on PostgreSQL, where orm_tst exists as a real
                    // schema.
                    Assert.Equal(new[] { "venda_item", "vendedor" }, db.Conn.GetTables("orm_tst"));
                    Assert.Contains("orm_tst", db.Conn.GetSchemas());
                    // The not null on the key column makes PostgreSQL reject a null key.
                    Assert.Throws<Npgsql.PostgresException>(() => db.Exec($"insert into {s}vendedor values (null, 'Bia')"));
                }
            }
        }

        [Fact]
        public void ErrorsForAnEmptyWhere()
        {
            using (OrmDb db = new OrmDb("sqlite"))
            {
                ISGDB sql = db.Sql;
                TableAttribute table = DatabaseUtils.GetTable(typeof(Rota));
                // Rota has no key, so both of its fields are returned for persisting.
                Dictionary<Field, object> noKey = DatabaseUtils.GetFieldsToPersist(new Rota() { Nr_dia = 1 }, null, null);
                Assert.Equal(2, noKey.Count);

                // A where built from an object needs a primary key.
                Assert.Contains("chave primária", Assert.Throws<MException>(() => sql.GetDML_Where(new Rota())).Message);
                Assert.Contains("Nenhum campo informado", Assert.Throws<MException>(() => sql.GetDML_Update(new Rota())).Message);
                // With true, a delete requires key fields, and Rota has none; with false, it
                // filters on every field instead.
                Assert.Contains("Nenhum campo foi identificado", Assert.Throws<MException>(() => sql.GetDML_Delete(table, noKey, true)).Message);
                // An empty value dictionary has nothing to filter on.
                Assert.Contains("Nenhum valor informado", Assert.Throws<MException>(() => sql.GetDML_Where(new Dictionary<Field, object>())).Message);
                // Later where conditions start with "and" followed by padding that aligns them
                // under the first one.
                Assert.Equal("delete from rota\nwhere cd_cliente = 0\nand   nr_dia = 1;", sql.GetDML_Delete(table, noKey, false));
                // ignoreEmptyWhere lets an update through without a where; a delete by every field matches a null one.
                Assert.Equal("update rota\nset\n  cd_cliente = 0,\n  nr_dia = 1;", sql.GetDML_Update(table, noKey, new Dictionary<Field, object>(), true));
                db.Create(typeof(Vendedor));
                db.Exec("insert into vendedor values (9, null)");
                // The count of 1 shows that the null name does not stop the row from matching.
                Assert.Equal(1, db.Conn.ExecuteNonQuery(sql.GetDML_Delete(new Vendedor() { Cd_vendedor = 9 }, false)));

                // The object and its table annotation are checked before any SQL is built.
                Assert.Throws<MException>(() => sql.GetDML_Insert(null, out bool r1));
                // An object whose class has no TableAttribute is rejected, and the message names
                // that attribute.
                Assert.Contains("TableAttribute", Assert.Throws<MException>(() => sql.GetDML_Insert(new object(), out bool r2)).Message);
            }
        }
    }
}
