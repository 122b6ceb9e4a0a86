/*
 * Gives each user name a single logging helper. It writes timestamped lines to a daily file under
 * Logs\<user>\ in the application folder, builds paths for archived .db3 files and deletes old
 * ones. GetManager caches instances in a static list matched without regard to case, so every
 * caller for the same user shares one RootFolder. AddLog writes to the file named for today and
 * can mirror each line to LogManager. RemoveOldLogs later parses those file names, and the
 * timestamped .db3 names from the GetHist methods, to delete anything older than DIAS_HISTORICO
 * days.
 */
using Market.Lib.Functions;
using Market.Lib.Socket;
using Market.Vendas.Control;
using Market.Vendas.Engine;
using Market.Vendas.Model.Entity;
using Market.Vendas.Model.Gestor;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;

namespace Market.Vendas.Control {    
    public class UserActionManager {
        /// <summary>
        /// Kept for the life of the process; entries are added but never removed.
        /// </summary>
        private static List<UserActionManager> instances = new List<UserActionManager>();

        /// <summary>
        /// Age limit in whole days; a file is deleted only when more than 15 full days have passed
        /// since the date in its name.
        /// </summary>
        private const int DIAS_HISTORICO = 15;
        public string UserName { get; set; }        
        public string RootFolder { get; set; }        

        public string FolderAtt {
            get {
                // Path.Combine with one argument returns it unchanged. The path relies on
                // RootFolder ending in a backslash, which the constructor guarantees.
                return System.IO.Path.Combine(RootFolder + @"Att\");
            }
        }

        public string FolderPedido {
            get {
                return System.IO.Path.Combine(RootFolder + @"Pedido\");
            }
        }

        public string FolderClientPre {
            get {
                return System.IO.Path.Combine(RootFolder + @"ClientePre\");
            }
        }

        public UserActionManager(string userName) {
            UserName = userName;
            RootFolder = Util.AppDir + @"Logs\" + userName + @"\";

            if (!Directory.Exists(RootFolder)) {
                Directory.CreateDirectory(RootFolder);
            }
        }

        public static UserActionManager GetManager(string userName) {
            // Returns null when IsEmpty(true) reports the name as empty, so callers must check the
            // result.
            if (userName.IsEmpty(true)) return null;
            // The match ignores case, so "abc" and "ABC" share one manager and one folder.
            var mgr = instances.Find(u => u.UserName.ToUpper().Equals(userName.ToUpper()));
            if (mgr == null) {
                mgr = new UserActionManager(userName);
                instances.Add(mgr);
            }

            return mgr;
        }

        public void AddLog(string msg, bool showTime = true, bool logManager = true) {
            // Opens today's yyyy.MM.dd.log in append mode on each call and closes it afterward, so
            // the file is created by the first line of each day.
            using (TextWriter w = new StreamWriter(this.RootFolder + DateTime.Now.ToString("yyyy.MM.dd") + ".log", true)) {
                try {
                    if (logManager) {
                        LogManager.LogLine((showTime ? (DateTime.Now.ToString("HH:mm:ss") + " => ") : "") + msg);
                    }
                    w.WriteLine((showTime ? (DateTime.Now.ToString("HH:mm:ss") + " => ") : "") + msg);
                } finally {
                    w.Flush();
                    w.Close();
                }
            }
        }

        public void AddLogError(string msg, Exception e = null) {
            if (e == null) {
                AddLog("[ERROR] " + msg, true, true);
            } else {
                // The message and the exception text go on separate lines; only e.Message is
                // recorded, not the stack trace.
                AddLog("[ERROR] " + (msg.IsEmpty(true) ? "" : msg + "\r\n") + e.Message, true, true);
            }
        }

        public void AddLine() {
            AddLog("--------------------------------------------------------------------------------------------------------------------------", false, true);
        }

        public void RemoveOldLogs() {
            try {
                DirectoryInfo d = new DirectoryInfo(this.RootFolder);
                FileInfo[] files = d.GetFiles("*.log");                

                foreach (FileInfo file in files) {
                    try {
                        // Turns yyyy.MM.dd into yyyy-MM-dd for parsing. A name that fails to parse
                        // is skipped silently by the empty catch.
                        DateTime data = Convert.ToDateTime(Path.GetFileNameWithoutExtension(file.Name).Replace(".", "-"));
                        if (DateTime.Now.Subtract(data).Days > DIAS_HISTORICO) {
                            file.Delete();
                        }
                    } catch {
                    }
                }                

                // Only the Att, Pedido and ClientePre folders are scanned, and any that don't
                // exist are skipped.
                DirectoryInfo dirAtt = Directory.Exists(this.FolderAtt) ? new DirectoryInfo(this.FolderAtt) : null;
                DirectoryInfo dirPedido = Directory.Exists(this.FolderPedido) ? new DirectoryInfo(this.FolderPedido) : null;
                DirectoryInfo dirClientPre = Directory.Exists(this.FolderClientPre) ? new DirectoryInfo(this.FolderClientPre) : null;
                files = new FileInfo[] { };

                if (dirAtt != null) {
                    files = files.Concat(dirAtt.GetFiles("*.db3")).ToArray();
                }

                if (dirPedido != null) {
                    files = files.Concat(dirPedido.GetFiles("*.db3")).ToArray();
                }

                if (dirClientPre != null) {
                    files = files.Concat(dirClientPre.GetFiles("*.db3")).ToArray();
                }

                if(files != null && files.Length > 0) {
                    foreach(FileInfo file in files) {
                        try {
                            var fileName = Path.GetFileNameWithoutExtension(file.Name);
                            // Takes yyMMdd from a yyMMdd_HHmmss name. Inserting at 4 before 2
                            // keeps the second index valid: yyMMdd becomes yyMM-dd, then yy-MM-dd,
                            // and the "20" prefix gives 20yy-MM-dd. A name shorter than six
                            // characters throws into the logged catch.
                            fileName = fileName.Substring(0, 6);
                            fileName = "20" + fileName.Insert(4, "-").Insert(2, "-");

                            DateTime data = Convert.ToDateTime(fileName);
                            if (DateTime.Now.Subtract(data).Days > DIAS_HISTORICO) {
                                file.Delete();
                            }
                        } catch(Exception e) {
                            this.AddLogError("Erro ao remover log antigo " + file.FullName, e);
                        }
                    }
                }
            } catch(Exception ex) {
                this.AddLogError("Erro no processo de exclusão de logs antigos", ex);
            }
        }

        /// <summary>
        /// Creates the folder if needed and names the file with the current second, in the format
        /// RemoveOldLogs parses.
        /// </summary>
        public string GetHistAttFilePath() {
            string path = RootFolder + @"Att\";
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }

            path += DateTime.Now.ToString("yyMMdd_HHmmss") + ".db3";
            return path;
        }

        public string GetHistPedidoFilePath() {
            string path = RootFolder + @"Pedido\";
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }

            path += DateTime.Now.ToString("yyMMdd_HHmmss") + ".db3";
            return path;
        }

        public string GetHistClientePreFilePath() {
            string path = RootFolder + @"ClientePre\";
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }

            path += DateTime.Now.ToString("yyMMdd_HHmmss") + ".db3";
            return path;
        }

        /// <summary>
        /// Files in RotaDia are not among the folders that RemoveOldLogs scans.
        /// </summary>
        public string GetHistRotaDiaFilePath() {
            string path = RootFolder + @"RotaDia\";
            if (!Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }

            path += DateTime.Now.ToString("yyMMdd_HHmmss") + ".db3";
            return path;
        }
    }
}
