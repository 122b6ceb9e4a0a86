using System.IO;

namespace Market.Lib.Functions
{
    public static class DirectoryUtils
    {
        /// <summary>
        /// Garante o separador de pasta no final (vazia continua vazia)
        /// </summary>
        public static string DirBarra(string dir)
        {
            if (string.IsNullOrEmpty(dir))
                return "";
            return dir.EndsWith("/") || dir.EndsWith("\\") ? dir : dir + Path.DirectorySeparatorChar;
        }
    }
}
