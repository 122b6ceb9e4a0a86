using System;
using System.Windows.Forms;
using Npgsql;
using Market.Vendas.View;
using Market.Vendas.Model;
using System.IO;
using Market.Lib.Functions;
using Market.Lib;

namespace Market.Vendas
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // This must run before any window is created.
            Application.SetCompatibleTextRenderingDefault(false);
            MessageDispatch.OnShowMessage += m => MessageBox.Show(m);
            // Exceptions from other threads arrive here.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionTrapper);
            // Exceptions on the UI thread arrive here and do not reach the AppDomain handler. The
            // handler must be attached before Application.Run.
            Application.ThreadException += (errorSender, error) =>
            {
                // Log the error
                WriteLogError(error.Exception.Message + "\r\n" + error.Exception.StackTrace);
                // Display a message to the user which includes the clean error
                MessageBox.Show("ThreadException: " + error.Exception.Message, "Erro inesperado", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                // Close the application
                Environment.Exit(0);
            };

            // This check runs before the database sync, so a second copy exits without touching
            // the schema.
            if (Util.ExistsOtherCurrentAppInstance())
            {
                MessageBox.Show("O serviço de vendas externas já esta em execução!");
                return;
            }

            // This is set before any model is used.
            MarketLibraryParams.ValidateFieldDescriptionRequired = false;
            // The structure is brought up to date before the main window opens, so forms never run
            // against an older schema.
            ServerDatabaseStruct.Syncronize();
            Application.Run(new frmMain());
        }

        public static void WriteLogError(string text)
        {
            // Any failure while logging is swallowed, so the handlers still go on to show the
            // message and exit.
            try
            {
                string saveDir = Path.Combine(Util.AppDir, "Logs");
                if (!Directory.Exists(saveDir))
                {
                    Directory.CreateDirectory(saveDir);
                }
                saveDir = Path.Combine(saveDir, "error.log");
                // The log is deleted and rewritten on every call, so error.log only ever holds the
                // most recent error.
                FileUtils.Delete(saveDir);
                using (var sw = new StreamWriter(saveDir, false))
                {
                    try
                    {
                        sw.Write(text);
                    }
                    finally
                    {
                        sw.Close();
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// The UnhandledExceptionTrapper which is set to catch otherwise unhandled exceptions thrown
        /// from the program and log the exception to the error log file before exiting
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">The UnhandledExceptionEventArgs that contains the event data</param>
        private static void UnhandledExceptionTrapper(Object sender, UnhandledExceptionEventArgs e)
        {
            if(e != null && e.ExceptionObject != null)
            {
            // Log the exception, display it to the user, then exit
                WriteLogError(e.ExceptionObject.ToString());
            }
            MessageBox.Show("UnhandledException: " + e.ExceptionObject.ToString(), "Erro inesperado", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            Environment.Exit(0);
        }
    }
}
