using System;
using System.Diagnostics;

namespace Market.Lib.Persistence.Log
{
    /// <summary>
    /// Registro de erros da biblioteca de persistência. As mensagens vão para os ouvintes de
    /// System.Diagnostics.Trace; sem ouvintes o registro fica desligado.
    /// </summary>
    public class LogManager
    {
        private static LogManager instance;

        public static LogManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LogManager();
                }
                return instance;
            }
        }

        public static bool Enabled
        {
            get { return Trace.Listeners.Count > 0; }
        }

        public void Error(Exception ex)
        {
            Error(ex, null, null, null, false);
        }

        /// <summary>
        /// withStackTrace acrescenta a pilha de chamadas da exceção.
        /// </summary>
        public void Error(Exception ex, string message, Type source, string method, bool withStackTrace)
        {
            Trace.TraceError(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss")
                             + (source != null ? " " + source.FullName + "." + method : "")
                             + (message != null ? " " + message : "")
                             + " " + ex.Message
                             + (withStackTrace ? Environment.NewLine + ex.StackTrace : ""));
        }
    }
}
