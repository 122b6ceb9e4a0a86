using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace Market.Lib.Functions
{
    /// <summary>
    /// Funções da aplicação e do ambiente
    /// </summary>
    public static class Util
    {
        [DllImport("libc")]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static Assembly AppAssembly
        {
            get { return Assembly.GetEntryAssembly(); }
        }

        /// <summary>
        /// Pasta da aplicação (a do executável; a dos testes sob o executor de testes), com a barra no final
        /// </summary>
        public static string AppDir
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                if (!dir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    dir += Path.DirectorySeparatorChar;
                return dir;
            }
        }

        /// <summary>
        /// Verifica se outro processo deste mesmo executável está rodando.
        /// Compara o executável de cada processo, pois no Mono o nome do processo é o do runtime.
        /// </summary>
        public static bool ExistsOtherCurrentAppInstance()
        {
            Process current = Process.GetCurrentProcess();
            string location = Path.GetFullPath(AppAssembly != null ? AppAssembly.Location : current.MainModule.FileName);
            StringComparison comparison = Path.DirectorySeparatorChar == '/' ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

            // No Linux o nome do processo no Mono varia ("mono", "mono-sgen", nome do exe): verifica todos
            Process[] processes = Directory.Exists("/proc") ? Process.GetProcesses() : Process.GetProcessesByName(current.ProcessName);
            foreach (Process p in processes)
            {
                if (p.Id == current.Id)
                    continue;
                try
                {
                    foreach (string path in GetProcessPaths(p))
                        if (string.Equals(Path.GetFullPath(path), location, comparison))
                            return true;
                }
                catch
                {
                    // processo encerrado ou sem acesso
                }
            }
            return false;
        }

        // Caminhos que identificam o executável do processo: no Linux os argumentos de /proc/<pid>/cmdline
        // (relativos à pasta de trabalho do processo), nos demais o módulo principal
        private static List<string> GetProcessPaths(Process p)
        {
            List<string> paths = new List<string>();
            string proc = "/proc/" + p.Id + "/";
            if (File.Exists(proc + "cmdline"))
            {
                byte[] buffer = new byte[4096];
                int size = readlink(proc + "cwd", buffer, buffer.Length);
                string cwd = size > 0 ? Encoding.UTF8.GetString(buffer, 0, size) : null;
                // Só o programa do processo conta: o próprio argv[0] ou, para o runtime do Mono, o primeiro
                // argumento que não é opção (um xvfb-run ou timeout que só recebe o caminho não conta)
                string[] args = File.ReadAllText(proc + "cmdline").Split('\0');
                bool mono = Path.GetFileName(args[0]).StartsWith("mono");
                foreach (string arg in args)
                {
                    if (arg.Length == 0 || arg.StartsWith("-") || (mono && arg == args[0]))
                        continue;
                    if (Path.IsPathRooted(arg))
                        paths.Add(arg);
                    else if (cwd != null)
                        paths.Add(Path.Combine(cwd, arg));
                    break;
                }
            }
            else
                paths.Add(p.MainModule.FileName);
            return paths;
        }

        /// <summary>
        /// Indica se a aplicação está rodando pelo Visual Studio
        /// </summary>
        public static bool RunningByVisualStudio()
        {
            return Debugger.IsAttached || Process.GetCurrentProcess().ProcessName.EndsWith(".vshost", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Versão da aplicação com as primeiras "parts" partes (ex.: 3 -> "1.2.3")
        /// </summary>
        public static string GetCurrentAppVersion(int parts)
        {
            return (AppAssembly ?? Assembly.GetCallingAssembly()).GetName().Version.ToString(parts);
        }
    }
}
