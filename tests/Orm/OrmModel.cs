/*
 * Defines the mapped model the ORM tests share, together with OrmDb, the fixture that gives each
 * test a fresh database. Table, Field and FieldDetail attributes drive both loading and SQL
 * generation. Venda is a master with a seller lookup column and two detail lists, whose rows point
 * back to it through their cd_venda key; Vendedor is the lookup, and Rota has no key. OrmDb opens
 * a SQLite temp file, or a PostgreSQL connection inside a transaction. Create and SeedSales build
 * the tables through the connection's dialect, and Dispose undoes everything, so each OrmDb must
 * be disposed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using Market.Lib.Functions;
using Market.Lib.Persistence.Database.Engine;
using Market.Lib.Persistence.Database.Map;
using Market.Lib.Persistence.Database.SGDB;
using Market.Lib.Persistence.Database.SGDB.Postgre;
using Market.Lib.Persistence.Database.SGDB.SQLite;
using Xunit;

namespace Tests.Orm
{
    // The ORM tests share the schema orm_tst and the global MarketLibraryParams: they run alone.
    [CollectionDefinition("Orm", DisableParallelization = true)]
    public class OrmCollection { }

    /// <summary>
    /// Three members persist as one-letter codes through EnumAttribute; Brinde has none and is
    /// stored by its number.
    /// </summary>
    public enum TipoItem
    {
        [EnumAttribute("Venda", "V")] Venda = 0,
        [EnumAttribute("Devolução", "D")] Devolucao = 1,
        [EnumAttribute("Bonificação", "B")] Bonificacao = 2,
        Brinde = 3,
    }

    [TableAttribute("orm_tst", "venda")]
    public class Venda
    {
        /// <summary>
        /// On PostgreSQL the Dm* domains become real domains named in the DDL, which is why Create
        /// runs them before the tables.
        /// </summary>
        [Field(Name = "cd_venda", Domain = typeof(DmInt), IsPK = true, Description = "Código")]
        public int Cd_venda { get; set; }
        [Field(Name = "nm_cliente", Domain = typeof(DmVarchar60), Description = "Cliente")]
        public string Nm_cliente { get; set; }
        [Field(Name = "is_finalizado", Domain = typeof(DmBoolean), Description = "Finalizado")]
        public bool Is_finalizado { get; set; }
        [Field(Name = "vl_venda", Domain = typeof(DmFloat), Description = "Valor")]
        public float Vl_venda { get; set; }
        [Field(Name = "dt_venda", Domain = typeof(DmData), Description = "Data")]
        public DateTime Dt_venda { get; set; }
        /// <summary>
        /// The column holds an integer, but the property is a Vendedor: loading puts the key into a
        /// new Vendedor, and the name is left for LoadLookups.
        /// </summary>
        [Field(Name = "cd_vendedor", Domain = typeof(DmInt), Description = "Vendedor")]
        public Vendedor Vendedor { get; set; }
        [FieldDetail]
        public List<VendaItem> Itens { get; set; }
        [FieldDetail]
        public Parcelas Parcelas { get; set; }
    }

    /// <summary>
    /// A named List subclass checks that the loader constructs the declared detail type.
    /// </summary>
    public class Parcelas : List<VendaParcela> { }

    [TableAttribute("orm_tst", "venda_item")]
    public class VendaItem
    {
        /// <summary>
        /// This key column is typed as the master, so loaded items get the very Venda instance that
        /// requested them.
        /// </summary>
        [Field(Name = "cd_venda", Domain = typeof(DmInt), IsPK = true)]
        public Venda Venda { get; set; }
        [Field(Name = "nr_item", Domain = typeof(DmInt), IsPK = true)]
        public int Nr_item { get; set; }
        /// <summary>
        /// The enum is part of the key and is stored through DmChar as its persisted code.
        /// </summary>
        [Field(Name = "tp_item", Domain = typeof(DmChar), IsPK = true)]
        public TipoItem Tp_item { get; set; }
        [Field(Name = "qt_item", Domain = typeof(DmFloat))]
        public double Qt_item { get; set; }
    }

    [TableAttribute("orm_tst", "venda_parcela")]
    public class VendaParcela
    {
        [Field(Name = "cd_venda", Domain = typeof(DmInt), IsPK = true)]
        public Venda Venda { get; set; }
        [Field(Name = "nr_parcela", Domain = typeof(DmInt), IsPK = true)]
        public int Nr_parcela { get; set; }
    }

    [TableAttribute("orm_tst", "vendedor")]
    public class Vendedor : IMappedLookup
    {
        /// <summary>
        /// The key is nullable so a filter object can leave it out; a plain int would filter on 0.
        /// </summary>
        [Field(Name = "cd_vendedor", DataType = DataType.Integer, IsPK = true)]
        public int? Cd_vendedor { get; set; }
        [Field(Name = "nm_vendedor", DataType = DataType.Varchar, Size = 40)]
        public string Nm_vendedor { get; set; }

        public bool Modified { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName = "") { }
        public void Limpar() { }
        public void NotifyLookupChanged(object lookupOld, string dsLookupOld, bool lookupInicial = false) { }
        public void NotifyBeforeLookupChanged(object lookupNew, bool lookupInicial = false) { }
    }

    // No schema and no primary key, as the device's rota_dia.
    [TableAttribute("rota")]
    public class Rota
    {
        [Field(Name = "cd_cliente", Domain = typeof(DmInt))]
        public int Cd_cliente { get; set; }
        [Field(Name = "nr_dia", Domain = typeof(DmInt))]
        public int Nr_dia { get; set; }
    }

    /// <summary>
    /// A test database: a temp SQLite file, or PostgreSQL inside a transaction that is rolled back
    /// (schema orm_tst, first in the search_path so the Dm* domains land there too).
    /// </summary>
    public sealed class OrmDb : IDisposable
    {
        public static readonly string PgConnectionString = ConnectionStrings.GetPostgre("127.0.0.1", "gestor", "market", "market", 5432, true);
        /// <summary>
        /// These are the tables SeedSales creates, in this order.
        /// </summary>
        public static readonly Type[] SaleTables = { typeof(Venda), typeof(VendaItem), typeof(VendaParcela), typeof(Vendedor), typeof(Rota) };

        public readonly CustomConnection Conn;
        public readonly bool IsPg;
        private readonly string file;
        /// <summary>
        /// Null on SQLite; Dispose uses that to decide whether to roll back.
        /// </summary>
        private readonly IDbTransaction tran;

        public OrmDb(string kind)
        {
            IsPg = kind == "pg";
            if (IsPg)
            {
                Conn = new PostgreConnection(PgConnectionString);
                // The transaction starts before the schema is created, so the rollback in Dispose
                // discards the schema, its domains and its tables.
                tran = Conn.BeginTransation();
                // "set local" lasts only until the transaction ends, and putting orm_tst first
                // makes unqualified domain names resolve there.
                Exec(Sql.GetSQL_CreateSchema(typeof(Venda)), "set local search_path to orm_tst, public");
            }
            else
            {
                // GetTempFileName creates an empty file, which the SQLite connection then uses as
                // its database.
                file = Path.GetTempFileName();
                Conn = new SQLiteConnection(ConnectionStrings.GetSQLite(file));
            }
        }

        public ISGDB Sql { get { return Conn.SGDB; } }

        public string Table(Type type) { return Conn.SGDB.GetSQLPart_TableName(type); }

        public void Exec(params string[] sqls)
        {
            foreach (string sql in sqls) Conn.ExecuteNonQuery(sql);
        }

        /// <summary>Creates the tables through the dialect (PostgreSQL: their domains first).</summary>
        public void Create(params Type[] types)
        {
            if (IsPg)
            {
                // Distinct means a domain used by several fields or tables is created only once;
                // SQLite creates no domains.
                foreach (Type domain in types.SelectMany(t => DatabaseUtils.GetFields<Field>(t, null)).Where(f => f.Domain != null).Select(f => f.Domain).Distinct())
                    Exec(Sql.GetSQL_CreateDomain(DatabaseUtils.GetDomain(domain)));
            }
            // Tables come after domains because their columns name the domains.
            foreach (Type type in types) Exec(Sql.GetSQL_CreateTable(type));
        }

        /// <summary>The sale tables with two sales, their items and instalments, and a seller.</summary>
        public void SeedSales()
        {
            // The tables are created here, so SeedSales expects them not to exist yet in this
            // OrmDb.
            Create(SaleTables);
            // Values follow the model's column order; sale 2 has no seller, and item 4 stores
            // Brinde as the digit 3.
            Exec($"insert into {Table(typeof(Vendedor))} values (7, 'Ana'), (8, 'Bia')",
                 $"insert into {Table(typeof(Venda))} values (1, 'Caio', 'S', 12.5, '2024-01-31', 7), (2, 'Davi', 'N', 30, '2024-02-29', null)",
                 $"insert into {Table(typeof(VendaItem))} values (1, 1, 'V', 2.5), (1, 2, 'D', 1), (1, 3, 'B', 4), (1, 4, '3', 1)",
                 $"insert into {Table(typeof(VendaParcela))} values (1, 1), (1, 2)",
                 $"insert into {Table(typeof(Rota))} values (10, 2), (11, 1)");
        }

        public void Dispose()
        {
            // Rolling back before disposing removes everything the test created on PostgreSQL.
            if (tran != null) Conn.Rollback(tran);
            Conn.Dispose();
            // The file is deleted only after the connection is disposed, since an open SQLite
            // connection may still hold it.
            if (file != null) File.Delete(file);
        }
    }
}
