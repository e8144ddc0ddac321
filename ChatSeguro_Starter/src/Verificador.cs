using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Configuration;

namespace ChatSeguro_Starter
{
    /// <summary>
    /// Compares the server version with chatseguro2.exe in the program folder. When the server is
    /// newer it fetches the file list. It always reports through BuscaConcluida, on a pool thread.
    /// </summary>
    public class Verificador
        {
            public WebClient webClient;
            /// <summary>
            /// Shared by every call, so entries accumulate if a check runs more than once.
            /// </summary>
            public System.Collections.Generic.List<String> arquivosNovos { get; set; }

            public System.Version CurrentVersion { get; set; }

            public event EventHandler<BuscarEventArgs> BuscaConcluida;

            public Verificador()
            {
                webClient = new WebClient();
                arquivosNovos = new List<String>();
            }

            public void verificar(Uri urlArquivos)
            {
                // The HTTP requests block, so they run on a pool thread. Handlers must marshal to
                // the UI thread themselves.
                ThreadPool.QueueUserWorkItem(o =>
                {
                bool arquivoNovo2 = false;
                    try
                    {
                        var httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(urlArquivos);

                        var httpWebResponse = httpWebRequest.GetResponse();
                        var contentStream = httpWebResponse.GetResponseStream();
                        var sr = new StreamReader(contentStream);
                        String readVersao = sr.ReadLine();
                        sr.Close();
                        String pastaExe = Application.StartupPath;
                        String nomeArquivoExecutavel = "chatseguro2.exe";

                        // Without chatseguro2.exe no update is offered, whatever the server says.
                        if (File.Exists(pastaExe + "\\" + nomeArquivoExecutavel))
                        {
                            FileVersionInfo versao = FileVersionInfo.GetVersionInfo(pastaExe + "\\" + nomeArquivoExecutavel);
                            System.Version versaoAtual = new System.Version(versao.FileVersion);
                            // Text that is not a version, such as "versão inválida", throws here
                            // and ends in the catch with no update.
                            System.Version versaoBaixada = new System.Version(readVersao);
                            int comparacao = versaoAtual.CompareTo(versaoBaixada);
                            arquivoNovo2 = false;
                            if (comparacao < 0)
                            {
                                arquivoNovo2 = true;
                            }
                        }

                        if (arquivoNovo2 == true)
                        {
                            string[] fileList = getFileList();
                            if (fileList != null)
                            {
                                foreach (string filename in fileList)
                                {
                                    arquivosNovos.Add(filename);
                                }
                            }
                            else
                            {
                                // A failed list download cancels the update rather than reporting
                                // nothing to download.
                                arquivoNovo2 = false;
                            }
                        } 
                    
                        BuscarEventArgs evt = new BuscarEventArgs();
                        evt.arquivos = arquivosNovos;
                        evt.atualizar = arquivoNovo2;

                        OnBuscaConcluida(evt);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        arquivoNovo2 = false;
                        // Every failure still raises the event with atualizar false, so the
                        // listener always gets one answer. Here arquivos stays null.
                        BuscarEventArgs evt = new BuscarEventArgs();
                        evt.atualizar = arquivoNovo2;
                        OnBuscaConcluida(evt);
                    }
                    finally
                    {

                    }
                }
                );
            }

            /// <summary>
            /// Reads one line of names separated by ';':
            /// "leiame.txt;dados.txt.gz;pasta/arquivo.txt" gives three entries. Returns null on any
            /// error, including an empty body, where ReadLine returns null.
            /// </summary>
            public string[] getFileList()
            {
                try
                {
                    var uriFileList = new Uri(ConfigurationManager.AppSettings["UrlAtualizacao"] + "filelistgz.html");
                    var httpWebRequestFileList = (HttpWebRequest)HttpWebRequest.Create(uriFileList);
                    var httpWebResponseFileList = httpWebRequestFileList.GetResponse();
                    var contentStreamFileList = httpWebResponseFileList.GetResponseStream();
                    var srFileList = new StreamReader(contentStreamFileList);
                    String readFileList = srFileList.ReadLine();
                    srFileList.Close();
                    string[] FileList = readFileList.Split(';');
                    return FileList;
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return null;
                }
                finally
                {

                }

            }

            /// <summary>
            /// Each entry is "name-version". A file is queued when it is missing locally or its
            /// FileVersion text differs from the server's in either direction.
            /// </summary>
            public void verificar_old(Uri urlArquivos)
            {
                ThreadPool.QueueUserWorkItem(o =>
                {

                    bool arquivoNovo = false;
                    try
                    {
                        var httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(urlArquivos);

                        var httpWebResponse = httpWebRequest.GetResponse();
                        var contentStream = httpWebResponse.GetResponseStream();
                        var sr = new StreamReader(contentStream);
                        String dataLine = sr.ReadLine();
                        string[] fileurls = dataLine.Split(';');


                        foreach (string pair in fileurls)
                        {
                            string pastaExe = Application.StartupPath;
                            string nomeArquivo = pair.Split('-')[0];
                            string versaoHttp = pair.Split('-')[1];
                            if (File.Exists(pastaExe + "\\" + nomeArquivo))
                            {
                                // Busca versão
                                FileVersionInfo versao = FileVersionInfo.GetVersionInfo(pastaExe + "\\" + nomeArquivo);
                                if (versao.FileVersion != versaoHttp)
                                {
                                    arquivoNovo = true;
                                    arquivosNovos.Add(nomeArquivo);
                                }
                            }
                            else
                            {
                                arquivoNovo = true;
                                arquivosNovos.Add(nomeArquivo);
                            }
                        }

                        BuscarEventArgs evt = new BuscarEventArgs();
                        evt.arquivos = arquivosNovos;
                        evt.atualizar = arquivoNovo;

                        OnBuscaConcluida(evt);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        arquivoNovo = false;
                        BuscarEventArgs evt = new BuscarEventArgs();
                        evt.atualizar = arquivoNovo;
                        OnBuscaConcluida(evt);
                    }
                    finally
                    {

                    }
                }
                );
            }

            protected virtual void OnBuscaConcluida(BuscarEventArgs e)
            {
                // The local copy keeps an unsubscribe between the null check and the call from
                // leaving a null delegate.
                EventHandler<BuscarEventArgs> handler = BuscaConcluida;
                if (handler != null)
                {
                    handler(this, e);
                }
            }

            public class BuscarEventArgs : EventArgs
            {
                public List<String> arquivos { get; set; }

                public bool atualizar { get; set; }
            }
        }
        
}
