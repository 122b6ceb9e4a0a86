using System;
using System.Diagnostics;
using System.IO;
using Market.Vendas.Control;
using Market.Vendas.Engine;
using Market.Vendas.Model;
using Market.Vendas.View;
using Xunit;

namespace Tests.App
{
    /// <summary>
    /// Tests that use the program's static state (server database path, configuration cache,
    /// running service, main window) share this collection, so they never run at the same time.
    /// </summary>
    [CollectionDefinition("Servidor")]
    public class ServidorCollection : ICollectionFixture<ServidorFixture> { }

    /// <summary>
    /// A fresh server database in a temp folder and a main window (not shown) whose tbLog
    /// receives the program's log.
    /// </summary>
    public class ServidorFixture : IDisposable
    {
        public string Pasta { get; private set; }

        public ServidorFixture()
        {
            Display.Ensure();
            Pasta = Path.Combine(Path.GetTempPath(), "mvs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Pasta);
            Manager.ConfiguracaoXML.Database.Path = Path.Combine(Pasta, "MarketVendasServer.db3");
            ServerDatabaseStruct.Syncronize();
            new frmMain();
        }

        public void Dispose()
        {
            ServiceManager.FinalizarServicos();
            frmMain.Instance.Dispose();
            try { Directory.Delete(Pasta, true); } catch { }
        }
    }

    /// <summary>
    /// Windows Forms under Mono needs an X display: without DISPLAY an Xvfb is started for the
    /// test run and stopped when the process ends.
    /// </summary>
    public static class Display
    {
        private static Process xvfb;

        public static string Name
        {
            get { Ensure(); return Environment.GetEnvironmentVariable("DISPLAY"); }
        }

        public static void Ensure()
        {
            lock (typeof(Display))
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
                    return;
                var psi = new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -screen 0 1024x768x24")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                xvfb = Process.Start(psi);
                xvfb.BeginErrorReadLine();
                string n = xvfb.StandardOutput.ReadLine();
                Environment.SetEnvironmentVariable("DISPLAY", ":" + n.Trim());
                EventHandler parar = (s, e) => { try { xvfb.Kill(); } catch { } };
                AppDomain.CurrentDomain.ProcessExit += parar;
                AppDomain.CurrentDomain.DomainUnload += parar;
            }
        }
    }
}
