/*
 * Builds zip archives with the Ionic DotNetZip library. ZipUtil collects file paths under one
 * archive name and writes Diretorio + Nome + ".zip" with every file at the archive root,
 * optionally deleting the sources once the archive exists. ZipsUtil groups files by archive name,
 * ignoring case, creating one ZipUtil per name, and compresses them all in one call.
 */
using System.Collections.Generic;
using Ionic.Zip;
using System.IO;

namespace Market.Lib
{
    public class ZipUtil : System.IDisposable
    {
        public string Nome { get; set; }
        public string Diretorio { get; set; }
        public List<string> Arquivos { get; set; }
        public ZipUtil()
        {
            Nome = "";
            Diretorio = "";
            Arquivos = new List<string>();
        }
        /// <summary>
        /// Salva arquivos em formato zip
        /// </summary>
        public bool Compactar(bool excluirArquivosOriginais = false)
        {
            if (Arquivos.Count == 0)
                return false;

            // The path is plain concatenation, so Diretorio needs its trailing separator: "/tmp/"
            // + "lote" gives "/tmp/lote.zip".
            string arquivoCompactado = Diretorio + Nome + ".zip";

            using (ZipFile zip = new ZipFile())
            {
                foreach (string arq in Arquivos)
                {
                    // An empty directory name places each file at the root of the archive,
                    // dropping its folder path.
                    zip.AddFile(arq, "");
                }
                zip.Save(arquivoCompactado);
            }

            // Exclui os arquivos originais se o zip foi gerado
            if ( File.Exists(arquivoCompactado) )
            {
                // Source files are deleted only after the archive file is confirmed on disk.
                if (excluirArquivosOriginais)
                {
                    foreach (string arq in Arquivos)
                    {          
                        File.Delete(arq);
                    }
                }
                return true;
            }
            return false;
        }

        public void Dispose()
        {
            Arquivos.Clear();
            // Arquivos is null after Dispose, so the instance cannot be used again.
            Arquivos = null;
        }
    }
    public class ZipsUtil : System.IDisposable
    {
        public string Diretorio { get; set; }
        public List<ZipUtil> Zips { get; set; }

        public ZipsUtil(string diretorio)
        {
            Zips = new List<ZipUtil>();
            Diretorio = diretorio;
        }
        public void Add(string nome, string arquivo)
        {
            int index = -1;

            // Procura zip existente
            for (int i = 0; i < Zips.Count; i++)
                if (Zips[i].Nome.ToUpper().Equals(nome.ToUpper()))
                {
                    // Names are compared upper-cased, so "Lote" and "LOTE" share the same archive.
                    index = i;
                    break;
                }

            // Se não existir cria um novo
            if (index == -1)
            {
                Zips.Add(new ZipUtil() { Nome=nome, Diretorio=Diretorio });
                // The recursive call finds the entry just added and appends the file to it.
                Add(nome, arquivo);
            }
            else
            {
                Zips[index].Arquivos.Add(arquivo);
            }
        }
        /// <summary>
        /// Compacta 
        /// </summary>
        public bool Compactar(bool excluirArquivosOriginais = false)
        {
            bool resultado = true;
            foreach (ZipUtil zu in Zips)
            {
                // A single failed archive makes the result false, but the remaining archives are
                // still compressed.
                if ( !zu.Compactar(excluirArquivosOriginais) )
                    resultado = false;
            }
            return resultado;
        }

        public void Dispose()
        {
            Zips.Clear();
            Zips = null;
        }
    }
}
