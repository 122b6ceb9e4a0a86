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
    /// test run and stopped when the process ends. Programs are started under coreutils' timeout,
    /// so they end even when this process dies before stopping them.
    /// </summary>
    public static class Display
    {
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
                Process xvfb = Start("Xvfb", "-displayfd 1 -nolisten tcp -screen 0 1024x768x24", 1800);
                Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine().Trim());
                EventHandler parar = (s, e) => Stop(xvfb);
                AppDomain.CurrentDomain.ProcessExit += parar;
                AppDomain.CurrentDomain.DomainUnload += parar;
            }
        }

        public static Process Start(string program, string args, int seconds)
        {
            var psi = new ProcessStartInfo("timeout", seconds + " " + program + " " + args)
            {
                UseShellExecute = false,
                WorkingDirectory = Path.GetTempPath(),
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            if (program != "Xvfb")
                psi.EnvironmentVariables["DISPLAY"] = Name;
            Process p = Process.Start(psi);
            p.ErrorDataReceived += (s, e) => { };
            p.BeginErrorReadLine();
            return p;
        }

        /// <summary>timeout passes the TERM signal on to the program it runs.</summary>
        public static void Stop(Process p)
        {
            if (p == null || p.HasExited) return;
            Process.Start("kill", "-TERM " + p.Id).WaitForExit();
            p.WaitForExit(10000);
        }
    }
}
