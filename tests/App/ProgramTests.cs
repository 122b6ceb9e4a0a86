/*
 * Checks the packaged program end to end. Each test instance copies the build output into its own
 * temporary folder and writes a configuration file that points the database into a dados
 * subfolder. It then launches the executable under mono through Display. A copy counts as started
 * once its database file holds a known column name. The single test checks that a second copy is
 * refused while the first runs, and that a new copy starts after both end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Runs copies of MarketVendasServer.exe (copied with its libraries into a temp folder) on an
    /// X display.
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The Guid gives each test instance its own folder, so copies from different runs never
        /// share files.
        /// </summary>
        private readonly string pasta = Path.Combine(Path.GetTempPath(), "mvs-exe-" + Guid.NewGuid().ToString("N"));
        private readonly string db;

        public ProgramTests()
        {
            Directory.CreateDirectory(pasta);
            // Only assemblies and config files are copied, which is enough for the copied
            // executable to run from the folder.
            foreach (string f in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                if (f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config"))
                    File.Copy(f, Path.Combine(pasta, Path.GetFileName(f)));
            db = Path.Combine(pasta, "dados", "servidor.db3");
            Directory.CreateDirectory(Path.GetDirectoryName(db));
            File.WriteAllText(Path.Combine(pasta, "MarketVendasServerConfig.xml"),
                "<ConfiguracaoXML><Database><Path>" + db + "</Path></Database></ConfiguracaoXML>");
        }

        public void Dispose()
        {
            // Errors are ignored, for example files still held by a process that has not yet
            // exited.
            try { Directory.Delete(pasta, true); } catch { }
        }

        private Process Run()
        {
            // Reading the output asynchronously keeps the child from blocking on a full output
            // pipe.
            Process p = Display.Start("mono", "\"" + Path.Combine(pasta, "MarketVendasServer.exe") + "\"", 120);
            p.BeginOutputReadLine();
            return p;
        }

        /// <summary>
        /// Polls every 100 ms: DatabaseReady(60) makes up to 600 checks. The column name appears in
        /// the schema text SQLite stores inside the file, so a plain text read finds it.
        /// </summary>
        private bool DatabaseReady(int seconds)
        {
            for (int i = 0; i < seconds * 10; i++)
            {
                if (File.Exists(db) && File.ReadAllText(db).Contains("is_habilita_pauta_supervisor"))
                    return true;
                Thread.Sleep(100);
            }
            return false;
        }

        [Fact]
        public void StartUpCreatesTheDatabaseAndASecondCopyIsRefused()
        {
            Process first = null, second = null, third = null;
            try
            {
                first = Run();
                Assert.True(DatabaseReady(60), "the first copy did not create its database");
                // Deleting the file means only a copy that really starts can make DatabaseReady
                // true again.
                File.Delete(db);
                second = Run();
                Assert.False(DatabaseReady(10), "the second copy started");
                // The refused copy must not bring down the one already running.
                Assert.False(first.HasExited);

                // Once the first copy is gone, a new one starts again.
                Display.Stop(first);
                Display.Stop(second);
                third = Run();
                Assert.True(DatabaseReady(60), "no copy starts after the first one ended");
            }
            finally
            {
                // Stopping every process here means no copy is left running when an assertion
                // fails.
                foreach (Process p in new[] { first, second, third })
                    Display.Stop(p);
            }
        }
    }
}
