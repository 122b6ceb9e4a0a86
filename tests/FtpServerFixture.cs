using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A real FTP server for the tests: Debian's pyftpdlib on 127.0.0.1, on a free port, serving a new temporary
    /// folder (Root) with write access for User/Pass; killed and the folder removed on Dispose.
    /// Mono's FtpWebRequest sends SIZE without TYPE I and pyftpdlib refuses SIZE in ASCII mode, so SIZE switches
    /// the session to binary first, as the usual servers answer it. The server also ends when its stdin closes, so
    /// a test process that dies leaves no server behind.
    /// </summary>
    public class FtpServerFixture : IDisposable
    {
        public const string User = "market";
        public const string Pass = "segredo";
        const string Script = "import os, sys, threading, pyftpdlib.handlers as h, pyftpdlib.__main__ as m; "
            + "threading.Thread(target=lambda: (sys.stdin.read(), os._exit(0)), daemon=True).start(); s = h.FTPHandler.ftp_SIZE; "
            + "h.FTPHandler.ftp_SIZE = lambda self, p: (setattr(self, '_current_type', 'i'), s(self, p)); m.main()";

        public string Root { get; private set; }
        public int Port { get; private set; }
        public string Url { get { return "ftp://127.0.0.1:" + Port; } }

        private readonly Process process;
        private readonly StringBuilder log = new StringBuilder();

        public FtpServerFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "ftp-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Port = FreePort();
            string python = File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3";
            ProcessStartInfo psi = new ProcessStartInfo(python, "-c \"" + Script + "\" -i 127.0.0.1 -p " + Port
                + " -d \"" + Root + "\" -u " + User + " -P " + Pass + " -w");
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            process = Process.Start(psi);
            DataReceivedEventHandler keep = (s, e) => { lock (log) log.AppendLine(e.Data); };
            process.OutputDataReceived += keep;
            process.ErrorDataReceived += keep;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();

            // Espera a porta aceitar conexões
            DateTime limit = DateTime.Now.AddSeconds(20);
            while (true)
            {
                try
                {
                    using (TcpClient probe = new TcpClient())
                        probe.Connect(IPAddress.Loopback, Port);
                    return;
                }
                catch (SocketException)
                {
                    if (process.HasExited || DateTime.Now > limit)
                    {
                        Dispose();
                        throw new Exception("FTP server did not start: " + log);
                    }
                    Thread.Sleep(100);
                }
            }
        }

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
            }
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
        }
    }
}
