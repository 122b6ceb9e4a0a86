/*
 * Runs Query and PostgreConnection directly against the PostgreSQL server named in
 * OrmDb.PgConnectionString, without the ORM layer. One test binds a parameter of each DbType and
 * reads the values and server-side types back, then reuses the Query with new SQL. Another checks
 * commit, rollback and nested transactions through TransactionCount, using a second connection to
 * see what is visible outside the transaction. A third checks that the connection is open on
 * creation, carries the application name, and reconnects after Disconnect. There are no SQLite
 * cases here.
 */
using System;
using System.Data;
using Market.Lib.Functions;
using Market.Lib.Persistence.Database;
using Market.Lib.Persistence.Database.SGDB.Postgre;
using Npgsql;
using Xunit;

namespace Tests.Orm
{
    [Collection("Orm")]
    public class QueryTests
    {
        [Fact]
        public void ParamsOfEachDbTypeTheProgramPasses()
        {
            using (PostgreConnection conn = new PostgreConnection(OrmDb.PgConnectionString))
            {
                // pg_typeof reports how the server typed each bound parameter, which the types
                // column checks.
                Query q = new Query(conn, "select cast(:i as integer) + 1 as i, :s || '!' as s, :d * 2 as d, :dt + 1 as dt, cast(:n as text) is null as n,"
                                          + " pg_typeof(:i)::text || ',' || pg_typeof(:s)::text || ',' || pg_typeof(:d)::text || ',' || pg_typeof(:dt)::text as types");
                q.Params.Add("i", DbType.Int32, 41);
                q.Params.Add("s", DbType.String, "Olá");
                // A float passed as DbType.Double arrives as double precision, so 1.25 times 2
                // reads back as the double 2.5.
                q.Params.Add("d", DbType.Double, 1.25f);
                q.Params.Add("dt", DbType.Date, new DateTime(2024, 2, 28));
                // A null string parameter reaches the server as SQL NULL, so "is null" yields
                // true.
                q.Params.Add("n", DbType.String, null);
                using (IDataReader dr = q.Open())
                {
                    Assert.True(dr.Read());
                    Assert.Equal(42, dr["i"]);
                    Assert.Equal("Olá!", dr["s"]);
                    Assert.Equal(2.5, dr["d"]);
                    Assert.Equal(new DateTime(2024, 2, 29), dr["dt"]);
                    Assert.Equal(true, dr["n"]);
                    Assert.Equal("integer,text,double precision,date", dr["types"]);
                }

                // The object is reused with new SQL and cleared parameters.
                q.SQL = "select :x as x";
                // Clear drops the five earlier parameters; an int bound as DbType.String then
                // comes back as the text "5".
                q.Params.Clear();
                q.Params.Add("x", DbType.String, 5);
                using (IDataReader dr = q.Open())
                {
                    Assert.True(dr.Read());
                    Assert.Equal("5", dr["x"]);
                }
            }
        }

        [Fact]
        public void CommitAndRollbackOnAPostgreConnection()
        {
            // A random suffix keeps the table name from colliding between runs; the table is
            // created outside any transaction, so the finally block drops it.
            string table = "orm_query_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            using (PostgreConnection conn = new PostgreConnection(OrmDb.PgConnectionString))
            using (PostgreConnection other = new PostgreConnection(OrmDb.PgConnectionString))
            {
                conn.ExecuteNonQuery("create table " + table + " (n integer)");
                try
                {
                    // PostgreSQL's count(*) is bigint, hence the cast to long.
                    Func<PostgreConnection, long> count = c => (long)c.ExecuteDataTable("select count(*) from " + table).Rows[0][0];
                    Action<int> insert = n =>
                    {
                        // The insert runs on conn, inside whatever transaction is current;
                        // "returning" gives the reader a row to read.
                        Query q = new Query(conn, "insert into " + table + " values (:n) returning n");
                        q.Params.Add("n", DbType.Int32, n);
                        using (IDataReader dr = q.Open())
                        {
                            Assert.True(dr.Read());
                        }
                    };

                    IDbTransaction tran = conn.BeginTransation();
                    insert(1);
                    Assert.Equal(1, count(conn));
                    // The second connection sees nothing until a commit.
                    Assert.Equal(0, count(other));
                    conn.Rollback(tran);
                    Assert.Equal(0, count(conn));
                    Assert.Equal(0, conn.TransactionCount);

                    // Nested levels share the outer transaction; only the outer Commit writes.
                    tran = conn.BeginTransation();
                    // A nested BeginTransation returns the same transaction object and raises
                    // TransactionCount to 2.
                    IDbTransaction inner = conn.BeginTransation();
                    Assert.Same(tran, inner);
                    Assert.Equal(2, conn.TransactionCount);
                    insert(2);
                    // Committing the inner level only lowers the count; the row stays invisible to
                    // the second connection.
                    conn.Commit(inner);
                    Assert.Equal(0, count(other));
                    conn.Commit(tran);
                    Assert.Equal(1, count(other));
                    Assert.Equal(0, conn.TransactionCount);
                }
                finally
                {
                    conn.ExecuteNonQuery("drop table " + table);
                }
            }
        }

        [Fact]
        public void PostgreConnectionIsOpenWhenReadAndReconnectsOnDemand()
        {
            PostgreConnection conn = new PostgreConnection(OrmDb.PgConnectionString);
            conn.SetApplicationName("Orm Tests");
            using (conn)
            {
                // The wrapper exposes the Npgsql connection, which is already open right after
                // construction.
                NpgsqlConnection npgsql = (NpgsqlConnection)conn.Connection;
                Assert.Equal(ConnectionState.Open, npgsql.State);
                using (NpgsqlCommand command = new NpgsqlCommand("select current_setting('application_name')", npgsql))
                {
                    Assert.Equal("Orm Tests", command.ExecuteScalar());
                }
                // With true, the current major version matches and "9" does not; with false, the
                // same major version no longer matches.
                Assert.True(PostgreUtils.IsServerVersion(npgsql, npgsql.PostgreSqlVersion.Major.ToString(), true));
                Assert.False(PostgreUtils.IsServerVersion(npgsql, "9", true));
                Assert.False(PostgreUtils.IsServerVersion(npgsql, npgsql.PostgreSqlVersion.Major.ToString(), false));

                // Disconnect closes the Npgsql connection; the next ExecuteDataTable opens it
                // again.
                conn.Disconnect();
                Assert.Equal(ConnectionState.Closed, npgsql.State);
                Assert.Equal(1, conn.ExecuteDataTable("select 1").Rows[0][0]);
            }
            // Disposal leaves Connected false.
            Assert.False(conn.Connected);
        }
    }
}
