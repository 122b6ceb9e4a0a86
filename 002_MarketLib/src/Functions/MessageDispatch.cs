using System;

namespace Market.Lib.Functions
{
    /// <summary>
    /// Mensagens da biblioteca para o usuário; a aplicação decide como mostrar (ex.: MessageBox)
    /// </summary>
    public static class MessageDispatch
    {
        public static event Action<string> OnShowMessage;

        public static void Show(string message)
        {
            Action<string> handler = OnShowMessage;
            if (handler != null)
                handler(message);
        }
    }
}
