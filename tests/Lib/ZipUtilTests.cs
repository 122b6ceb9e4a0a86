/*
 * Tests ZipUtil, which packs Arquivos into Diretorio + Nome + '.zip', and ZipsUtil, which groups
 * files by zip name; the results are read back with DotNetZip through Entries. Each test gets its
 * own temporary folder, deleted on Dispose.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Market.Lib;
using Xunit;

namespace Tests.Lib
{
    public class ZipUtilTests : IDisposable
    {
        /// <summary>
        /// The trailing separator lets file names be appended directly.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "zip-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public ZipUtilTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string NewFile(string name, string text)
        {
            File.WriteAllText(dir + name, text);
            return dir + name;
        }

        // Entradas do zip como "nome=conteúdo;..."
        private static string Entries(string zipFile)
        {
            // Entries are sorted by name and their content is decoded as UTF-8, so the string does
            // not depend on the order inside the zip.
            using (ZipFile zip = ZipFile.Read(zipFile))
                return string.Join(";", zip.Entries.OrderBy(e => e.FileName).Select(e =>
                {
                    MemoryStream ms = new MemoryStream();
                    e.Extract(ms);
                    return e.FileName + "=" + Encoding.UTF8.GetString(ms.ToArray());
                }));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CompactarWritesZipAndDeletesOriginalsOnlyWhenAsked(bool excluir)
        {
            ZipUtil zip = new ZipUtil { Nome = "pacote", Diretorio = dir };
            zip.Arquivos.Add(NewFile("a.txt", "um"));
            zip.Arquivos.Add(NewFile("b.txt", "dois"));
            Assert.True(zip.Compactar(excluir));
            // Entry names are the bare file names, without their folder.
            Assert.Equal("a.txt=um;b.txt=dois", Entries(dir + "pacote.zip"));
            Assert.Equal(!excluir, File.Exists(dir + "a.txt"));
            Assert.Equal(!excluir, File.Exists(dir + "b.txt"));
        }

        [Fact]
        public void CompactarWithoutFilesReturnsFalse()
        {
            // With no files, Compactar returns false and writes no zip.
            Assert.False(new ZipUtil { Nome = "vazio", Diretorio = dir }.Compactar());
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void ZipsUtilGroupsFilesByZipNameIgnoringCase()
        {
            ZipsUtil zips = new ZipsUtil(dir);
            zips.Add("Vendas", NewFile("a.txt", "um"));
            zips.Add("VENDAS", NewFile("b.txt", "dois"));
            zips.Add("outro", NewFile("c.txt", "tres"));
            // 'Vendas' and 'VENDAS' share one zip, named with the spelling added first; with true
            // all three originals are deleted, leaving only the two zips.
            Assert.True(zips.Compactar(true));
            Assert.Equal("a.txt=um;b.txt=dois", Entries(dir + "Vendas.zip"));
            Assert.Equal("c.txt=tres", Entries(dir + "outro.zip"));
            Assert.Equal(2, Directory.GetFiles(dir).Length);
        }
    }
}
