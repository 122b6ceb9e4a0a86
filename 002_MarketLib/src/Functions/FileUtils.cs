using System.IO;

namespace Market.Lib.Functions
{
    public static class FileUtils
    {
        /// <summary>
        /// Apaga o arquivo se existir. Não gera exceção; retorna se o arquivo não existe mais.
        /// </summary>
        public static bool Delete(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch
            {
            }
            return !File.Exists(path);
        }
    }
}
