/*
 * Writes an error entry to a log file, creating its folder first if needed. The entry is a
 * timestamped message line and, when an exception is given, its type, message and stack trace.
 */
using System;
using System.IO;

namespace Market.Lib.Functions
{
    public static class LogUtils
    {
        /// <summary>
        /// Grava o erro no arquivo de log (append = acrescenta ao final, senão substitui)
        /// </summary>
        public static void WriteError(string msg, Exception ex, bool append, string filePath)
        {
            // This is empty for a bare file name, so no folder is created in that case.
            string dir = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            using (StreamWriter sw = new StreamWriter(filePath, append))
            {
                sw.WriteLine("[" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "] " + msg);
                if (ex != null)
                    sw.WriteLine(ex.GetType().FullName + ": " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }
    }
}
