/*
 * Writes progress text into the main form's log box and frames alerts and errors in boxes of
 * asterisks. Each UI access goes through PodeAdiconarLog, so logging is silently skipped when the
 * form does not exist or is being disposed. LogError builds one message and hands it to LogAlert,
 * which writes through LogLine and Log.
 */
using Market.Lib.Functions;
using Market.Vendas.View;
using System;
using System.Text;
using System.Windows.Forms;

namespace Market.Vendas.Engine
{
    public static class LogManager
    {
        public static void ClearLog()
        {
            if (PodeAdiconarLog())
            {
                frmMain.Instance.tbLog.Text = "";
                frmMain.Instance.tbErro.Clear();
            }
        }

        public static bool PodeAdiconarLog()
        {
            // False when the form was never created or is being torn down; every writer checks
            // this first.
            return frmMain.Instance != null && !frmMain.Instance.Disposing && !frmMain.Instance.IsDisposed;
        }

        public static void Log(string log)
        {
            if (PodeAdiconarLog())
            {
                try
                {
                    frmMain.Instance.tbLog.AppendText(log);
                    // DoEvents handles pending window messages so the text box repaints during
                    // long synchronous work.
                    Application.DoEvents();
                }
                catch
                {
                    Application.DoEvents();
                }
            }
        }

        public static void LogLine(string log)
        {
            LogManager.Log(log + "\r\n");
        }

        public static void LogError(string msg, Exception e = null)
        {
            // For example, a message "Falha" with an exception gives "[ERROR] Falha", a line
            // break, the exception's full type name, another line break and its message.
            LogManager.LogAlert("[ERROR] " + (StringHelper.IsEmpty(msg, true) ? "" : msg) + (e == null ? "" : (StringHelper.IsEmpty(msg, true) ? "" : "\r\n") + e.GetType().FullName + "\r\n" + e.Message));
        }

        public static void LogError(Exception e)
        {
            LogError(null, e);
        }

        public static void LogAlert(string msg, bool linhaDupla = false)
        {
            // Only '\r' is used to split, so the '\n' left at the start of later pieces is removed
            // by Trim.
            string[] lines = msg.Split('\r');

            int maxLength = 0;

            ArrayHelper.ForEach(lines, (l) =>
            {
                if (l.Trim().Length > maxLength)
                    maxLength = l.Trim().Length;
            });

            // The frame is 12 characters wider than the longest trimmed line: six for "***** " and
            // six for " *****"; a two-letter message gives 14 asterisks.
            string base_msg = new StringBuilder().Append('*', maxLength + 12).ToString();

            LogLine(base_msg);

            if (linhaDupla)
                LogLine(base_msg);

            ArrayHelper.ForEach(lines, (l) =>
            {
                LogLine("***** " + StringHelper.PadBoth(l.Trim(), maxLength) + " *****");
            });

            LogLine(base_msg);

            if (linhaDupla)
                LogLine(base_msg);
        }
    }
}
