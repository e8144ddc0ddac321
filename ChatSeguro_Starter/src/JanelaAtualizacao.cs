using System;
using System.Collections;
using System.ComponentModel;
using System.Net;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.Configuration;

namespace ChatSeguro_Starter
{
    public partial class JanelaAtualizacao : Form
    {
        public Verificador verificador = new Verificador();
        public bool fechar = false;
        private WebClient webClient;
        public Baixador bx;
        // The name of the file being downloaded.
        public string nomearquivo;

        /// <summary>
        /// The window closes when arquivosBaixados reaches quantArquivos. Every completion counts,
        /// failed or not.
        /// </summary>
        public int arquivosBaixados = 0;
        public int quantArquivos = 0;
        private int porcentagemTotal = 0;
        private long bytesTotal = 0;
        /// <summary>
        /// Both tables are keyed by the "file" query value and hold the latest percentage and byte
        /// count for each file.
        /// </summary>
        private Hashtable progressTable = new Hashtable();
        private Hashtable bytesTable = new Hashtable();
        

        public JanelaAtualizacao()
        {
            InitializeComponent();
            verificador.BuscaConcluida += onBuscaConcluida;

            // The URL of the file to be downloaded.       
            Uri fileUrl = new Uri(ConfigurationManager.AppSettings["UrlAtualizacao"] + "versao.php");
            // The check starts before the form is shown. Its result arrives on a pool thread in
            // onBuscaConcluida.
            verificador.verificar(fileUrl);
        }

        public void onBuscaConcluida(object sender, Verificador.BuscarEventArgs e)
        {
            try
            {
                // On the second pass through Invoke this removal does nothing. The window reacts
                // to a single check.
                verificador.BuscaConcluida -= onBuscaConcluida;

                // Thread synchronization
                if (this.InvokeRequired)
                {
                    // Invoke blocks the pool thread until the UI thread has handled the result;
                    // the return keeps the work from running twice.
                    this.Invoke(new MethodInvoker(
                        delegate()
                        {
                            onBuscaConcluida(sender, e);
                        })
                    );

                    return;
                }

                if (e.atualizar == true)
                {
                    // Matches on the process name without ".exe". Only instances whose main window
                    // title is exactly "Chat Seguro 2" are killed.
                    Process[] processos = Process.GetProcessesByName("ChatSeguro2");

                    if (processos.Length >= 1)
                    {
                        if (MessageBox.Show("Precisa fechar o Chat Seguro para Atualizar. Deseja atualizar agora?", "Chat Seguro - Atualizar", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            foreach (Process x in processos)
                            {
                                if (x.MainWindowTitle == "Chat Seguro 2")
                                {
                                    x.Kill();
                                }
                            }
                        }
                        else
                        {
                            // Declining closes the window before any file is requested.
                            this.Close();
                            return;
                        }
                    }

                    this.label1.Text = "Atualizando, aguarde...";
                    this.progressBar1.Visible = true;
                    this.progressBar1.Maximum = 100;
                    this.progressBar1.Value = 0;
                    // Set before any download starts, so every Completed call compares against the
                    // full count.
                    quantArquivos = e.arquivos.Count;
                    foreach (string arquivo in e.arquivos)
                    {
                        label3.Text = "File: " + arquivo;
                        label3.Visible = true;
                        // All downloads start at once, each with its own Baixador and WebClient.
                        baixar(arquivo);
                    }
                }
                else
                {
                    // The text is set before Close so it can still be read in FormClosed.
                    this.label1.Text = "Sem atualizações.";
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                this.label1.Text = "Error: " + ex.Message;
                // Any failure of the check closes the window instead of leaving it waiting.
                this.Close();

            }
        }

        public void verificar()
        {
        }

        

        public void baixar(string nomeArquivo)
        {
            bx = new Baixador(nomeArquivo);
            webClient = bx.webClient;
            // The "file" entry is how ProgressChanged and Completed tell concurrent downloads
            // apart. It is the only entry, so QueryString[0] reads the same value.
            webClient.QueryString.Add("file", nomeArquivo);
            // The handlers go on before bx.baixar starts the transfer, so no early event is
            // missed.
            webClient.DownloadProgressChanged +=
  new DownloadProgressChangedEventHandler(ProgressChanged);
            webClient.DownloadFileCompleted +=
              new AsyncCompletedEventHandler(Completed);

            this.label2.Visible = true;
            this.label3.Visible = false;
            bx.baixar();
        }



        public void ProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Thread synchronization
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(
                    delegate()
                    {
                        ProgressChanged(sender, e);
                    })
                );
            }
            else
            {
                var client = (WebClient)sender;
                string filename = client.QueryString[0];
                calcularProgressbar(filename, e.ProgressPercentage, e.BytesReceived);
            }
        }

        public void calcularProgressbar(string filename, int porcentagem, long bytesreceived)
        {
            // Totals are rebuilt from the tables on every call, not accumulated.
            porcentagemTotal = 0;
            bytesTotal = 0;

            // Guarda o progresso de cada arquivo
            if (progressTable.Contains(filename))
            {
                progressTable[filename] = porcentagem;
            }
            else
            {
                progressTable.Add(filename, porcentagem);
            }

            foreach (DictionaryEntry percentual in progressTable)
            {
                porcentagemTotal += (int)percentual.Value;
            }

            // Guarda os bytes de cada arquivo
            if (bytesTable.Contains(filename))
            {
                bytesTable[filename] = bytesreceived;
            }
            else
            {
                bytesTable.Add(filename, bytesreceived);
            }

            foreach (DictionaryEntry bytesArquivo in bytesTable)
            {
                bytesTotal += (long)bytesArquivo.Value;
            }

            // Averages over the files that have reported so far. a.txt at 50% and b.txt at 100%
            // give 150 / 2 = 75. Bytes are summed: 100 + 200 = 300.
            int porcentagemProgressBar = porcentagemTotal / progressTable.Count;
            progressBar1.Value = porcentagemProgressBar;
            // Both tables always receive the same keys, so this percentage equals the bar's.
            label2.Text = "Downloading: " + bytesTotal + " bytes. " + (porcentagemTotal / bytesTable.Count) + "%";
            label3.Text = "File: " + filename;
            progressBar1.Refresh();

        }


        private void Completed(object sender, AsyncCompletedEventArgs e)
        {
            // Thread synchronization
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(
                    delegate()
                    {
                        Completed(sender, e);
                    })
                );

            }
            else
            {

                var client = (WebClient)sender;
                string filename = client.QueryString["file"];

                this.progressBar1.Value = 100;

                this.progressBar1.Update();

                // Counted before the try, so a failed or rejected file still moves the window
                // toward closing.
                arquivosBaixados++;
                
                try
                {
                    if (e.Error != null)
                    {
                        // Rethrowing a 404 or network error skips the copy, so the installed file
                        // stays as it was.
                        throw e.Error;
                    }
                    if (filename.Contains("/"))
                    {
                        string nomeArquivo2 = filename.Split('/')[1];
                        string pastaArquivo = filename.Split('/')[0];
                        // "dados.txt.gz" becomes "dados.txt", the name unzipFile writes and the
                        // name copied to the program folder.
                        string filenameSemGz = nomeArquivo2.Replace(".gz", "");
                        // The downloaded, unpacked and target names are each checked under both
                        // c:\Temp and the program folder before anything is created or copied.
                        if (!estaDentroDaPasta("c:\\Temp", "c:\\Temp\\" + pastaArquivo) ||
                            !estaDentroDaPasta("c:\\Temp", "c:\\Temp\\" + pastaArquivo + "\\" + nomeArquivo2) ||
                            !estaDentroDaPasta("c:\\Temp", "c:\\Temp\\" + pastaArquivo + "\\" + filenameSemGz) ||
                            !estaDentroDaPasta(Application.StartupPath, Application.StartupPath + "\\" + pastaArquivo) ||
                            !estaDentroDaPasta(Application.StartupPath, Application.StartupPath + "\\" + pastaArquivo + "\\" + nomeArquivo2) ||
                            !estaDentroDaPasta(Application.StartupPath, Application.StartupPath + "\\" + pastaArquivo + "\\" + filenameSemGz))
                        {
                            throw new InvalidOperationException("Nome de arquivo inválido: " + filename);
                        }
                        if (File.Exists("c:\\Temp\\" + pastaArquivo + "\\" + nomeArquivo2))
                        {

                            if (!Directory.Exists(Application.StartupPath + "\\" + pastaArquivo))
                            {
                                Directory.CreateDirectory(Application.StartupPath + "\\" + pastaArquivo);
                            }
                            if (!Directory.Exists("c:\\Temp\\" + pastaArquivo))
                            {
                                Directory.CreateDirectory("c:\\Temp\\" + "\\" + pastaArquivo);
                            }

                            if (nomeArquivo2.Contains(".gz"))
                            {
                                FileInfo file = new FileInfo("c:\\Temp\\" + pastaArquivo + "\\" + nomeArquivo2);
                                unzipFile(file);
                                // If unzipFile throws on data that is not gzip, this copy never
                                // runs and the installed file is kept.
                                File.Copy("c:\\Temp\\" + pastaArquivo + "\\" + filenameSemGz, Application.StartupPath + "\\" + pastaArquivo + "\\" + filenameSemGz, true);
                            }
                            else
                            {
                                File.Copy("c:\\Temp\\" + pastaArquivo + "\\" + nomeArquivo2, Application.StartupPath + "\\" + pastaArquivo + "\\" + nomeArquivo2, true);
                            }


                        }
                    }
                    else
                    {
                        string filenameSemGz = filename.Replace(".gz", "");
                        if (!estaDentroDaPasta("c:\\Temp", "c:\\Temp\\" + filename) ||
                            !estaDentroDaPasta("c:\\Temp", "c:\\Temp\\" + filenameSemGz) ||
                            !estaDentroDaPasta(Application.StartupPath, Application.StartupPath + "\\" + filename) ||
                            !estaDentroDaPasta(Application.StartupPath, Application.StartupPath + "\\" + filenameSemGz))
                        {
                            throw new InvalidOperationException("Nome de arquivo inválido: " + filename);
                        }
                        if (File.Exists("c:\\Temp\\" + filename))
                        {
                            if (filename.Contains(".gz"))
                            {
                                FileInfo file = new FileInfo("c:\\Temp\\" + filename);
                                unzipFile(file);
                                File.Copy("c:\\Temp\\" + filenameSemGz, Application.StartupPath + "\\" + filenameSemGz, true);
                            }
                            else
                            {
                                File.Copy("c:\\Temp\\" + filename, Application.StartupPath + "\\" + filename, true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error is logged only, so the remaining downloads continue.
                    Console.WriteLine("Erro: " + ex.Message);
                }

                if (arquivosBaixados >= quantArquivos)
                {
                    this.Close();
                }
            }
        }

        private static bool estaDentroDaPasta(string pastaBase, string caminho)
        {
            string baseCompleta = Path.GetFullPath(pastaBase).TrimEnd('\\') + "\\";
            string caminhoCompleto = Path.GetFullPath(caminho);
            return caminhoCompleto.StartsWith(baseCompleta, StringComparison.OrdinalIgnoreCase);
        }

        public void unzipFile(FileInfo fileToDecompress)
        {
            try
            {
                using (FileStream originalFileStream = fileToDecompress.OpenRead())
                {
                    string currentFileName = fileToDecompress.FullName;
                    // Drops only the last extension: c:\Temp\dados.txt.gz gives c:\Temp\dados.txt.
                    string newFileName = currentFileName.Remove(currentFileName.Length - fileToDecompress.Extension.Length);

                    using (FileStream decompressedFileStream = File.Create(newFileName))
                    {
                        using (GZipStream decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
                        {
                            decompressionStream.CopyTo(decompressedFileStream);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Rethrown so the caller skips the copy.
                throw;
            }
        }
    }
}
