namespace Market.Lib.Functions
{
    public static class FtpUtils
    {
        /// <summary>
        /// Garante a barra '/' no final da pasta do FTP (vazia continua vazia)
        /// </summary>
        public static string DirBarra(string dir)
        {
            if (string.IsNullOrEmpty(dir))
                return "";
            return dir.EndsWith("/") ? dir : dir + "/";
        }
    }
}
