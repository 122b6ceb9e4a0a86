/*
 * Drives the movel_info, ftp_config and gerar commands through a session from the fixture's Login.
 * It checks the reply lines and also what the server leaves on disk: the movel_info files in the
 * user folder, and the SQLite update file that gerar writes to the FTP folder, plain or zipped.
 * Ler opens that file so counts, keys and photos can be compared with the PostgreSQL data. The
 * ComandosFixture comes through xunit's 'Comandos' collection, so these tests share its server,
 * database and folders and do not run in parallel with the collection's other tests.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Market.Lib.Persistence.XML;
using Market.Vendas.Model;
using Xunit;

namespace Tests.Commands
{
    /// <summary>movel_info, ftp_config and gerar.</summary>
    [Collection("Comandos")]
    public class GerarTests
    {
        private readonly ComandosFixture f;

        public GerarTests(ComandosFixture f)
        {
            this.f = f;
        }

        [Fact]
        public void MovelInfoKeepsTheDeviceKeysInTheUsersFolder()
        {
            using (Movel m = f.Login())
            {
                string xml = f.PastaUsuario + "movel_info.xml";
                // Removing the XML first means the Assert.Single checks below see only the keys
                // this command writes, whatever earlier runs left.
                File.Delete(xml);
                // VERSION_CODE=x is not a number and A=B=C carries two '=' signs; the text file
                // still keeps every pair as sent, in order.
                Assert.Equal(new[] { "190 Informações processadas" }, m.Comando("movel_info ID=abc ID_TESTE=t1 VERSION_NAME=2.1 VERSION_CODE=x A=B=C", "190"));
                Assert.Equal(new[] { "ID=abc", "ID_TESTE=t1", "VERSION_NAME=2.1", "VERSION_CODE=x", "A=B=C" }, File.ReadAllLines(f.PastaUsuario + "movel_info.txt"));
                MovelConfigXML config = XMLSerializer.Deserialize<MovelConfigXML>(xml);
                MovelInfo key = Assert.Single(config.Key);
                MovelInfo teste = Assert.Single(config.KeyTeste);
                // The non-numeric VERSION_CODE is stored as 0.
                Assert.Equal(new object[] { "abc", "t1", "2.1", 0 }, new object[] { key.Id, key.IdTeste, key.VersionName, key.VersionCode });
                // ID_TESTE adds a second entry whose Id is the test id, with no link of its own
                // and the same version and last-access time as the main key.
                Assert.Equal(new object[] { "t1", null, "2.1", 0, key.UltimoAcesso }, new object[] { teste.Id, teste.IdTeste, teste.VersionName, teste.VersionCode, teste.UltimoAcesso });
                Assert.NotNull(key.UltimoAcesso);

                // The same ID is found again; without ID_TESTE its link is cleared.
                Assert.Equal(new[] { "190 Informações processadas" }, m.Comando("movel_info ID=abc VERSION_CODE=41", "190"));
                Assert.Equal(new[] { "ID=abc", "VERSION_CODE=41" }, File.ReadAllLines(f.PastaUsuario + "movel_info.txt"));
                config = XMLSerializer.Deserialize<MovelConfigXML>(xml);
                key = Assert.Single(config.Key);
                // VERSION_NAME, absent this time, keeps its earlier 2.1, while VERSION_CODE=41
                // replaces the 0.
                Assert.Equal(new object[] { null, "2.1", 41 }, new object[] { key.IdTeste, key.VersionName, key.VersionCode });
                // The t1 entry stays in KeyTeste after the link to it is cleared.
                Assert.Single(config.KeyTeste);
            }
        }

        [Fact]
        public void FtpConfigSendsTheSettingsLocalPicksTheLocalAddress()
        {
            using (Movel m = f.Login())
            {
                Assert.Equal(new[] { "200 Iniciando retorno das configurações de FTP -> local", "201 127.0.0.1", "202 2121", "203 movel", "204 ftp-senha", "205 /movel/", "290 Configurações de FTP enviadas" },
                    m.Comando("ftp_config local", "290"));
                // Without the option the header has no '-> local' suffix and the address is
                // localhost.
                Assert.Equal(new[] { "200 Iniciando retorno das configurações de FTP", "201 localhost" }, m.Comando("ftp_config", "290").Take(2));
            }
        }

        /// <summary>
        /// Runs each query on the SQLite file and keys its rows by the query text, so a repeated
        /// query keeps only its last result. A row is its fields joined by one space, with byte
        /// arrays as Base64 so photos survive as text, and a query with no rows maps to an empty
        /// list.
        /// </summary>
        private static Dictionary<string, List<string>> Ler(string db3, params string[] consultas)
        {
            Dictionary<string, List<string>> r = new Dictionary<string, List<string>>();
            using (SQLiteConnection c = new SQLiteConnection("Data Source=" + db3))
            {
                c.Open();
                foreach (string sql in consultas)
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, c))
                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        List<string> linhas = new List<string>();
                        while (dr.Read())
                            linhas.Add(string.Join(" ", Enumerable.Range(0, dr.FieldCount).Select(i => dr.GetValue(i) is byte[] ? Convert.ToBase64String((byte[])dr.GetValue(i)) : Convert.ToString(dr.GetValue(i)))));
                        r[sql] = linhas;
                    }
            }
            return r;
        }

        /// <summary>
        /// Order and count matter: the 410 progress lines are expected in exactly this order,
        /// numbered 1 to 17.
        /// </summary>
        private static readonly string[] Tabelas = { "cliente", "cliente_plano_pgto", "produto", "produto_foto", "produto_grupo", "plano_pgto", "preco_acrescimo",
            "receber", "parametro", "comissao", "flex", "pauta", "pauta_item", "rota_dia", "historico_venda", "produto_panfleto", "grade_classificacao" };

        [Fact]
        public void GerarZipWithProgressHoldsEveryTableOfTheSeller()
        {
            // A 1000x400 photo comes back as a JPEG of 512x204.
            using (Bitmap foto = new Bitmap(1000, 400))
            using (MemoryStream png = new MemoryStream())
            {
                // The photo is stored as PNG, so a JPEG in the output shows that gerar converted
                // it.
                foto.Save(png, ImageFormat.Png);
                ComandosFixture.Pg("update produto.tb_produto_foto set bi_foto = @p0 where nr_produto = 1001", png.ToArray());
            }
            List<string> r;
            using (Movel m = f.Login())
                r = m.Comando("gerar progresso zip", "490");
            Assert.Equal("400 Iniciando geração do arquivo de atualização", r[0]);
            Assert.Equal(Tabelas.Select((t, i) => "410 " + t + " [" + (i + 1) + "/17]"), r.Where(l => l.StartsWith("410")));
            // produto_grupo is the table checked for percentage steps: 50, then 100, then its OK.
            Assert.Equal(new[] { "411 50", "411 100", "411 OK" }, r.SkipWhile(l => l != "410 produto_grupo [5/17]").Skip(1).Take(3));
            // Each of the 17 tables ends with exactly one '411 OK'.
            Assert.Equal(17, r.Count(l => l == "411 OK"));
            Assert.Equal(new[] { "420 Geração conluída", "420 att_movel10.zip", "490 Geração de atualização concluída" }, r.Skip(r.Count - 3));

            // The entry is extracted with overwrite on, so a file from an earlier run is replaced.
            string db3 = Path.Combine(f.Pasta, "att.db3");
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(f.PastaFtp, "att_movel10.zip")))
                Assert.Single(zip.Entries, e => e.FullName == "att_movel10.db3").ExtractToFile(db3, true);
            Dictionary<string, List<string>> d = Ler(db3, Tabelas.Select(t => "select count(*) from " + t).Concat(new[] {
                "select cd_cliente from cliente where cd_cliente < 1000 or cd_base_vendedor <> 10 order by 1",
                "select cd_cliente, nr_documento, ds_especie, vl_saldo from receber order by 1, 2",
                "select cd_cliente, nr_dia from rota_dia order by 1, 2",
                "select count(*) from historico_venda where cd_cliente = 103",
                "select bi_foto from produto_foto" }).ToArray());
            // Every exported table must have at least one row.
            foreach (string t in Tabelas)
                Assert.NotEqual("0", d["select count(*) from " + t][0]);
            // Customers registered by other tests have codes from 1000 on.
            Assert.Equal(new[] { "100", "101", "102" }, d["select cd_cliente from cliente where cd_cliente < 1000 or cd_base_vendedor <> 10 order by 1"]);
            Assert.Equal(new[] { "100 1001 DUPLICATA 500", "100 2002 CHEQUE PRE 200", "101 3003 DUPLICATA 300" }, d["select cd_cliente, nr_documento, ds_especie, vl_saldo from receber order by 1, 2"]);
            // PostgreSQL's string_agg uses the same key order as the SQLite query, so the
            // comma-joined 'client day' pairs must match the seller's route rows exactly.
            Assert.Equal(ComandosFixture.Pg("select string_agg(cd_base_cliente || ' ' || nr_dia, ',' order by cd_base_cliente, nr_dia) from cadastro.tb_vendedor_rota_dia where cd_base_vendedor = 10"),
                string.Join(",", d["select cd_cliente, nr_dia from rota_dia order by 1, 2"]));
            // The history of another seller's client stays out.
            Assert.Equal(new[] { "0" }, d["select count(*) from historico_venda where cd_cliente = 103"]);
            // Every photo must decode as a JPEG: 400 × 512 / 1000 = 204.8, so the height keeps the
            // aspect ratio and drops the fraction.
            foreach (string foto in d["select bi_foto from produto_foto"])
                using (Image img = Image.FromStream(new MemoryStream(Convert.FromBase64String(foto))))
                    Assert.Equal(new object[] { ImageFormat.Jpeg, 512, 204 }, new object[] { img.RawFormat, img.Width, img.Height });

            // The history copy holds the same database.
            string copia = Directory.GetFiles(f.PastaUsuario + @"Att\", "*.db3").OrderBy(x => x).Last();
            // Of the .db3 files in the user's Att folder, the last by name must hold the same
            // three customers below 1000.
            Assert.Equal(new[] { "3" }, Ler(copia, "select count(*) from cliente where cd_cliente < 1000")["select count(*) from cliente where cd_cliente < 1000"]);
        }

        [Fact]
        public void GerarWithoutOptionsWritesTheDb3AndSendsNoProgress()
        {
            List<string> r;
            using (Movel m = f.Login())
                r = m.Comando("gerar", "490");
            // Without 'zip', the announced file is the .db3 itself.
            Assert.Contains("420 att_movel10.db3", r);
            // Without 'progresso' no percentage lines appear, so every 411 line is an OK.
            Assert.Equal(new[] { "411 OK" }, r.Where(l => l.StartsWith("411")).Distinct());
            Assert.Equal(new[] { "3" }, Ler(Path.Combine(f.PastaFtp, "att_movel10.db3"), "select count(*) from cliente where cd_cliente < 1000")["select count(*) from cliente where cd_cliente < 1000"]);
        }
    }
}
