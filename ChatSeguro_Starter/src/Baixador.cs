using System;
using System.Net;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Configuration;
using System.IO.Compression;

namespace ChatSeguro_Starter
{
    /// <summary>
    /// Downloads one update file from the configured update URL into c:\Temp, or into one subfolder
    /// of it for names like "pasta/arquivo.txt".
    /// </summary>
    public class Baixador
    {
        /// <summary>
        /// Public so the window can attach its progress and completion handlers before baixar
        /// starts the transfer.
        /// </summary>
        public WebClient webClient;

        // The file that will be downloaded.
        private string nomeArquivo;

        public Baixador(string nomeArquivo)
        {
            this.nomeArquivo = nomeArquivo;
            webClient = new WebClient();
        }

        public void baixar()
        {
            bool deuErro = false;
            try
            {
                // The URL of the file to be downloaded.       
                Uri fileUrl = new Uri(ConfigurationManager.AppSettings["UrlAtualizacao"] + nomeArquivo);

                // Only the first two segments become the local path: "pasta/arquivo.txt" is saved
                // as c:\Temp\pasta\arquivo.txt. The URL keeps the full name.
                if (nomeArquivo.Contains("/"))
                {
                    fileUrl = new Uri(ConfigurationManager.AppSettings["UrlAtualizacao"] + nomeArquivo);
                    string nomeArquivo2 = nomeArquivo.Split('/')[1];
                    string pastaArquivo = nomeArquivo.Split('/')[0];
                    // From here on the field holds only the bare file name, without the folder.
                    nomeArquivo = nomeArquivo2;
                    // Both paths are resolved first, so ".." segments that leave c:\Temp are
                    // rejected before any folder is created or file deleted.
                    if (!estaDentroDaPasta("c:\\Temp", "c:\\Temp\\" + pastaArquivo) ||
                        !estaDentroDaPasta("c:\\Temp", "c:\\Temp\\" + pastaArquivo + "\\" + nomeArquivo))
                    {
                        throw new InvalidOperationException("Nome de arquivo inválido: " + pastaArquivo + "/" + nomeArquivo);
                    }
                    // Cria Diretorio Temporario
                    if (!Directory.Exists("c:\\Temp"))
                    {
                        Directory.CreateDirectory("c:\\Temp\\");
                    }
                    // Cria Diretorio Temporario
                    if (!Directory.Exists("c:\\Temp\\" + pastaArquivo))
                    {
                        Directory.CreateDirectory("c:\\Temp\\" + pastaArquivo);
                    }
                    if (File.Exists("c:\\Temp\\" + pastaArquivo + "\\" + nomeArquivo))
                    {
                        File.Delete("c:\\Temp\\" + pastaArquivo + "\\" + nomeArquivo);
                    }
                    // Returns at once. Transfer errors arrive through DownloadFileCompleted, not
                    // through the catch below.
                    webClient.DownloadFileAsync(fileUrl, "c:\\Temp\\" + pastaArquivo + "\\" + nomeArquivo);
                }
                else
                {
                    if (!estaDentroDaPasta("c:\\Temp", "c:\\Temp\\" + nomeArquivo))
                    {
                        throw new InvalidOperationException("Nome de arquivo inválido: " + nomeArquivo);
                    }
                    if (!Directory.Exists("c:\\Temp"))
                    {
                        Directory.CreateDirectory("c:\\Temp\\");
                    }
                    if (File.Exists("c:\\Temp\\" + nomeArquivo))
                    {
                        File.Delete("c:\\Temp\\" + nomeArquivo);
                    }
                    webClient.DownloadFileAsync(fileUrl, "c:\\Temp\\" + nomeArquivo);
                }
                webClient.DownloadFileCompleted +=
                  new AsyncCompletedEventHandler(Completed);
            }
            catch (Exception ex)
            {
                // Only failures before the transfer starts reach here: a bad URL, a rejected name
                // or a file system error.
                MessageBox.Show("Erro: " + ex.Message);
                deuErro = true;
            }
            finally
            {
            }
            if (deuErro)
            {
                MessageBox.Show("Ocorreram problemas durante a atualização, ChatSeguro não foi atualizado!");
            }
        }

        /// <summary>
        /// The trailing backslash on the base keeps "c:\Temp2\x" from counting as inside "c:\Temp".
        /// The comparison ignores case, as Windows paths do.
        /// </summary>
        private static bool estaDentroDaPasta(string pastaBase, string caminho)
        {
            string baseCompleta = Path.GetFullPath(pastaBase).TrimEnd('\\') + "\\";
            string caminhoCompleto = Path.GetFullPath(caminho);
            return caminhoCompleto.StartsWith(baseCompleta, StringComparison.OrdinalIgnoreCase);
        }

        private void Completed(object sender, AsyncCompletedEventArgs e)
        {
            try
            {
                if (File.Exists("c:\\Temp\\" + nomeArquivo))
                {
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro copiando arquivo: " + ex.Message);
            }
        }
    }
}
