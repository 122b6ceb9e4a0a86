/*
 * Tests the server's SQLite storage directly through Manager, against the shared ServidorFixture.
 * Manager holds static state, namely the database path in ConfiguracaoXML and the loaded
 * configuration. A test that changes the path restores it and clears the configuration afterwards,
 * so later tests see the fixture's database again. The cases cover upgrading an older file, a
 * configuration round trip, and adding, changing and deleting users, including saving while
 * another connection holds the write lock.
 */
using System.Data.SQLite;
using System.IO;
using System.Threading;
using Market.Vendas.Control;
using Market.Vendas.Model;
using Market.Vendas.Model.Entity;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// xUnit runs classes of one collection one after another and gives them the same collection
    /// fixture, which keeps these tests from changing Manager's shared path at the same time.
    /// </summary>
    [Collection("Servidor")]
    public class ServerDatabaseTests
    {
        private readonly ServidorFixture fixture;

        public ServerDatabaseTests(ServidorFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void SyncronizeUpgradesAnOlderFileKeepingItsUsers()
        {
            string old = Manager.ConfiguracaoXML.Database.Path;
            string path = Path.Combine(fixture.Pasta, "antigo.db3");
            try
            {
                // The old-shaped file has a usuario table without is_habilita_pauta_supervisor and
                // no configuracao table.
                using (SQLiteConnection conn = Manager.GetSQLiteConnection(path))
                {
                    Manager.GetSQLiteCommand(conn, "create table usuario (nm_usuario varchar(50), ds_senha varchar(50), cd_vendedor integer, is_todos_clientes boolean)").ExecuteNonQuery();
                    Manager.GetSQLiteCommand(conn, "insert into usuario values ('ana', 'x', 7, 1)").ExecuteNonQuery();
                }
                Manager.ConfiguracaoXML.Database.Path = path;
                // A second run on an already upgraded file must succeed as well.
                ServerDatabaseStruct.Syncronize();
                ServerDatabaseStruct.Syncronize();

                // Looking up "ANA" returns the row stored as 'ana', so the lookup by name ignores
                // case.
                Usuario ana = Usuario.Find("ANA");
                Assert.Equal(7, ana.cd_vendedor);
                Assert.True(ana.is_todos_clientes);
                // The added column reads as false on rows that existed before the upgrade.
                Assert.False(ana.is_habilita_pauta_supervisor);
                ana.is_habilita_pauta_supervisor = true;
                ana.Persist();
                Assert.True(Usuario.Find("ana").is_habilita_pauta_supervisor);
                // the configuracao table the old file lacked exists now
                new Configuracao() { nr_porta_servidor = 5001 }.Persist();
                Assert.Equal(5001, Configuracao.Load().nr_porta_servidor);
            }
            finally
            {
                Manager.ConfiguracaoXML.Database.Path = old;
                Manager.ClearCashConfiguracao();
                // Clearing the pools releases pooled connections that could still hold the
                // temporary file.
                SQLiteConnection.ClearAllPools();
            }
        }

        [Fact]
        public void ConfigurationIsSavedAndReadBack()
        {
            Configuracao c = new Configuracao()
            {
                nr_porta_servidor = 6001, ds_endereco_ftp_local = "10.0.0.2", ds_endereco_ftp_externo = "ftp.example",
                nr_porta_ftp = 21, nm_usuario_ftp = "ftp", ds_senha_ftp = "s1", ds_root_folder_ftp = "/movel/",
                ds_root_folder_ftp_local = fixture.Pasta + Path.DirectorySeparatorChar, ds_servidor_banco = "127.0.0.1",
                nm_banco = "gestor", nr_porta_banco = 5432, nm_usuario_banco = "market", ds_senha_banco = "s2"
            };
            c.Persist();
            c.nr_porta_servidor = 6002;
            // The second save must replace the first: reading back has to give 6002, not 6001.
            c.Persist();
            // The comparison then reads the configuration again through Manager.Configuracao.
            Manager.ClearCashConfiguracao();

            Configuracao l = Manager.Configuracao;
            // Every public property is compared, so a field the save or load leaves out fails the
            // test.
            foreach (var p in typeof(Configuracao).GetProperties())
                Assert.Equal(p.GetValue(c, null), p.GetValue(l, null));
        }

        [Fact]
        public void UsersAreAddedChangedAndDeleted()
        {
            new Usuario() { nm_usuario = "bia", ds_senha = "1", cd_vendedor = 3, Novo = true }.Persist();
            new Usuario() { nm_usuario = "caio", ds_senha = "2", cd_vendedor = 4, is_todos_clientes = true, Novo = true }.Persist();

            Usuario bia = Usuario.Load().Find(u => u.nm_usuario == "bia");
            bia.ds_senha = "9";
            bia.is_habilita_pauta_supervisor = true;
            bia.Persist();
            Usuario caio = Usuario.Find("caio");
            caio.Excluir = true;
            caio.Persist();

            Assert.Null(Usuario.Find("caio"));
            bia = Usuario.Find("bia");
            Assert.Equal("9", bia.ds_senha);
            Assert.Equal(3, bia.cd_vendedor);
            Assert.True(bia.is_habilita_pauta_supervisor);
            // The change to bia must update its row, not add one.
            Assert.Single(Usuario.Load().FindAll(u => u.nm_usuario == "bia"));

            // An accented name is saved once and deleted.
            Usuario joao = new Usuario() { nm_usuario = "joão", ds_senha = "3", cd_vendedor = 5, Novo = true };
            joao.Persist();
            // Persisting the same object twice must still leave only one row.
            joao.Persist();
            Assert.Single(Usuario.Load().FindAll(u => u.nm_usuario == "joão"));
            joao.Excluir = true;
            joao.Persist();
            Assert.Null(Usuario.Find("joão"));

            // A save waits while another connection holds the database's write lock.
            using (SQLiteConnection other = Manager.GetServerConnection())
            {
                // begin immediate takes SQLite's write lock on the other connection. The thread
                // commits after one second, so bia.Persist must wait for the lock instead of
                // failing. Join in the finally lets the commit finish before the other connection
                // is disposed.
                Manager.GetSQLiteCommand(other, "begin immediate").ExecuteNonQuery();
                Thread commit = new Thread(() => { Thread.Sleep(1000); Manager.GetSQLiteCommand(other, "commit").ExecuteNonQuery(); });
                commit.Start();
                try { bia.Persist(); } finally { commit.Join(); }
            }
        }
    }
}
