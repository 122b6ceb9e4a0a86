/*
 * Exercises SimpleFtpClient against the pyftpdlib server of FtpServerFixture, which xunit shares
 * across this class, and checks the results directly in the server's Root folder and in a local
 * temporary folder. Each test gets a new client and local folder, and the folder is removed on
 * Dispose. Server files persist across the class's tests, so each test uses its own names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Market.Lib.Socket.Ftp;
using Xunit;

namespace Tests.Lib
{
    public class SimpleFtpClientTests : IClassFixture<FtpServerFixture>, IDisposable
    {
        private readonly FtpServerFixture ftp;
        private readonly SimpleFtpClient client;
        private readonly string local = Path.Combine(Path.GetTempPath(), "ftpc-" + Guid.NewGuid().ToString("N"));
        // Mais de dois buffers (5120) do cliente
        private readonly byte[] data = new byte[12000];

        public SimpleFtpClientTests(FtpServerFixture ftp)
        {
            this.ftp = ftp;
            client = new SimpleFtpClient(ftp.Url, FtpServerFixture.User, FtpServerFixture.Pass);
            Directory.CreateDirectory(local);
            // The fixed seed gives the same 12000 bytes on every run.
            new Random(7).NextBytes(data);
        }

        public void Dispose()
        {
            Directory.Delete(local, true);
        }

        private string OnServer(string remote)
        {
            return Path.Combine(ftp.Root, remote);
        }

        [Fact]
        public void DownloadToStreamAndToFile()
        {
            File.WriteAllBytes(OnServer("down.bin"), data);
            MemoryStream ms = new MemoryStream();
            client.Download("down.bin", ms);
            Assert.Equal(data, ms.ToArray());

            string file = Path.Combine(local, "down.bin");
            client.Download("down.bin", file);
            Assert.Equal(data, File.ReadAllBytes(file));
        }

        [Fact]
        public void FailedDownloadLeavesNoFile()
        {
            string file = Path.Combine(local, "falta.bin");
            // A missing remote file raises WebException and leaves no local file behind, not even
            // an empty one.
            Assert.Throws<WebException>(() => client.Download("falta.bin", file));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void UploadRaisesBeginProgressAndEnd()
        {
            string file = Path.Combine(local, "up.bin");
            File.WriteAllBytes(file, data);
            List<string> events = new List<string>();
            client.BeginFileTransfer += (s, e) => events.Add("begin " + e.Action + " " + e.LocalPath + " " + e.RemotePath + " " + e.FileSize + " " + e.TransferedSize);
            client.FileTransferProgress += (s, e) => events.Add("progress " + e.TransferedSize);
            client.EndFileTransfer += (s, e) => events.Add("end " + e.TransferedSize);

            client.Upload("up.bin", file);

            // Progress comes once per buffer: 5120, 10240, then the remaining 1760 to reach 12000.
            // Begin reports the full size with nothing transferred yet.
            Assert.Equal(new[] { "begin Upload " + file + " up.bin 12000 0", "progress 5120", "progress 10240", "progress 12000", "end 12000" }, events);
            // The server may finish writing after the client returns, so this waits up to 5
            // seconds for the full length.
            for (int i = 0; i < 100 && (!File.Exists(OnServer("up.bin")) || new FileInfo(OnServer("up.bin")).Length < data.Length); i++)
                Thread.Sleep(50);
            Assert.Equal(data, File.ReadAllBytes(OnServer("up.bin")));
        }

        [Fact]
        public void CreateDirectoryRenameAndDelete()
        {
            client.CreateDirectory("pasta");
            Assert.True(Directory.Exists(OnServer("pasta")));
            File.WriteAllText(OnServer("pasta/velho.txt"), "x");

            // The new name is relative to the old file's folder, so novo.txt lands in pasta.
            client.Rename("pasta/velho.txt", "novo.txt");
            Assert.Equal(new[] { "novo.txt" }, Directory.GetFileSystemEntries(OnServer("pasta"), "*").Select(Path.GetFileName));

            client.Delete("pasta/novo.txt");
            Assert.Empty(Directory.GetFileSystemEntries(OnServer("pasta")));
        }

        [Fact]
        public void FileSizeDateAndListings()
        {
            Directory.CreateDirectory(OnServer("lista"));
            File.WriteAllBytes(OnServer("lista/dados.bin"), data);
            DateTime modified = new DateTime(2020, 5, 6, 12, 0, 0, DateTimeKind.Utc);
            File.SetLastWriteTimeUtc(OnServer("lista/dados.bin"), modified);

            Assert.Equal(12000, client.GetFileSize("lista/dados.bin"));
            // The returned date string is parsed and compared in local time.
            Assert.Equal(modified.ToLocalTime(), DateTime.Parse(client.GetFileCreatedDateTime("lista/dados.bin")));
            Assert.Equal(new[] { "dados.bin" }, client.DirectoryListSimple("lista"));
            // The detailed listing has a single Unix-style line: '-' for a plain file, then the
            // size and the name.
            Assert.Matches(@"^-\S+\s.* 12000 .* dados\.bin$", Assert.Single(client.DirectoryListDetailed("lista")));
        }
    }
}
