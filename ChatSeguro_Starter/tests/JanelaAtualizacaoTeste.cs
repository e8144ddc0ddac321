using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ChatSeguro_Starter.Tests
{
    // Os testes usam a mesma porta (App.config) e a mesma pasta do programa: rodam um de cada vez.
    public class JanelaAtualizacaoTeste : IDisposable
    {
        /// <summary>
        /// Request paths, without the leading slash, mapped to response bodies. Any other path gets
        /// a 404.
        /// </summary>
        readonly Dictionary<string, byte[]> arquivos = new Dictionary<string, byte[]>();
        /// <summary>
        /// Every request path in arrival order. Locked because pool threads add to it.
        /// </summary>
        readonly List<string> pedidos = new List<string>();
        /// <summary>
        /// Starts released. executarJanela resets it so responses wait until the window is shown.
        /// </summary>
        readonly ManualResetEventSlim liberado = new ManualResetEventSlim(true);
        readonly HttpListener servidor = new HttpListener();
        readonly string chatseguro2 = Application.StartupPath + "\\chatseguro2.exe";

        public JanelaAtualizacaoTeste()
        {
            // Each test starts without chatseguro2.exe. Only tests that call instalarChatSeguro2
            // have one.
            File.Delete(chatseguro2);
            servidor.Prefixes.Add("http://127.0.0.1:8765/");
            servidor.Start();
            new Thread(atender) { IsBackground = true }.Start();
        }

        void atender()
        {
            while (servidor.IsListening)
            {
                HttpListenerContext contexto;
                // GetContext throws once Dispose closes the listener, which ends this loop.
                try { contexto = servidor.GetContext(); }
                catch (Exception) { return; }
                // Each request runs on its own thread, so one held at liberado does not block the
                // others.
                ThreadPool.QueueUserWorkItem(o =>
                {
                    string nome = contexto.Request.Url.AbsolutePath.TrimStart('/');
                    lock (pedidos) pedidos.Add(nome);
                    liberado.Wait();
                    byte[] conteudo;
                    try
                    {
                        if (arquivos.TryGetValue(nome, out conteudo))
                            contexto.Response.OutputStream.Write(conteudo, 0, conteudo.Length);
                        else
                            contexto.Response.StatusCode = 404;
                        contexto.Response.Close();
                    }
                    catch (Exception) { } // o Verificador lê só a primeira linha e pode fechar a conexão antes do fim da resposta
                });
            }
        }

        public void Dispose()
        {
            // Released first, so no request is left waiting when the listener closes.
            liberado.Set();
            servidor.Close();
            File.Delete(chatseguro2);
        }

        void servir(string nome, string texto)
        {
            arquivos[nome] = Encoding.UTF8.GetBytes(texto);
        }

        // O chatseguro2.exe da pasta do programa, com a versão de arquivo 1.0.0.0 deste build.
        void instalarChatSeguro2()
        {
            File.Copy(typeof(JanelaAtualizacao).Assembly.Location, chatseguro2);
        }

        // Sob o Mono, o WebClient avisa a primeira thread de janelas do processo: todas as janelas
        // dos testes rodam nessa mesma thread, como no programa, que tem uma só.
        static readonly Control threadDaJanela = iniciarThreadDaJanela();

        static Control iniciarThreadDaJanela()
        {
            Control controle = null;
            var pronto = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                try
                {
                    controle = new Control();
                    // Creating the handle here binds Invoke on this control to this thread.
                    controle.CreateControl();
                }
                finally { pronto.Set(); }
                // A message loop with no form keeps this thread serving every test.
                Application.Run();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            pronto.Wait();
            return controle;
        }

        // Abre a janela; o servidor só responde com ela aberta, como acontece com o servidor remoto.
        // Devolve o texto de label1 quando ela fecha.
        string executarJanela(Action<JanelaAtualizacao> aoAbrir = null)
        {
            string texto = null;
            var fechada = new ManualResetEventSlim();
            liberado.Reset();
            threadDaJanela.Invoke(new MethodInvoker(() =>
            {
                var janela = new JanelaAtualizacao();
                janela.FormClosed += (s, e) =>
                {
                    texto = janela.Controls["label1"].Text;
                    fechada.Set();
                };
                // aoAbrir runs on a pool thread, not the window thread, so it must Invoke to touch
                // controls.
                janela.Shown += (s, e) => ThreadPool.QueueUserWorkItem(o =>
                {
                    if (aoAbrir != null)
                        aoAbrir(janela);
                    liberado.Set();
                });
                janela.Show();
            }));
            Assert.True(fechada.Wait(60000), "A janela não fechou sozinha.");
            return texto;
        }

        [Fact]
        public void SemAtualizacaoAJanelaFechaSozinha()
        {
            instalarChatSeguro2();
            servir("versao.php", "1.0.0.0\n");

            Assert.Equal("Sem atualizações.", executarJanela());
            // With equal versions the file list is never requested.
            Assert.Equal(new[] { "versao.php" }, pedidos);
        }

        [Fact]
        public void AtualizacaoInstalaCadaArquivoNaPastaDoPrograma()
        {
            string pasta = Application.StartupPath;
            instalarChatSeguro2();
            Directory.CreateDirectory(pasta + "\\pasta");
            foreach (string antigo in new[] { "\\leiame.txt", "\\dados.txt", "\\pasta\\arquivo.txt", "\\faltando.txt", "\\corrompido.txt" })
                File.WriteAllText(pasta + antigo, "versão antiga");
            servir("versao.php", "2.0.0.0\n");
            // The five entries cover a plain file, gzip, a 404, corrupt gzip and a subfolder.
            servir("filelistgz.html", "leiame.txt;dados.txt.gz;faltando.txt;corrompido.txt.gz;pasta/arquivo.txt\n");
            servir("corrompido.txt.gz", "isto não é gzip");
            servir("leiame.txt", "leia-me novo");
            servir("pasta/arquivo.txt", "arquivo novo");
            using (var memoria = new MemoryStream())
            {
                using (var gz = new GZipStream(memoria, CompressionMode.Compress))
                    gz.Write(Encoding.UTF8.GetBytes("dados novos"), 0, 11);
                // Read after the GZipStream is disposed, so the gzip trailer is already in
                // memoria. ToArray still works on the closed stream.
                arquivos["dados.txt.gz"] = memoria.ToArray();
            }

            executarJanela();

            Assert.Equal("leia-me novo", File.ReadAllText(pasta + "\\leiame.txt"));
            Assert.Equal("dados novos", File.ReadAllText(pasta + "\\dados.txt"));
            Assert.Equal("arquivo novo", File.ReadAllText(pasta + "\\pasta\\arquivo.txt"));
            // O que não veio (404) ou veio corrompido não substitui o arquivo instalado.
            Assert.Equal("versão antiga", File.ReadAllText(pasta + "\\faltando.txt"));
            Assert.Equal("versão antiga", File.ReadAllText(pasta + "\\corrompido.txt"));
            Assert.Contains("faltando.txt", pedidos);
        }

        [Fact]
        public void ChatSeguroAbertoERespostaNaoNaoBaixaNada()
        {
            string chat = Path.Combine(Path.GetTempPath(), "ChatSeguro2");
            // A process named ChatSeguro2 makes the window ask before updating. sleep 60 keeps it
            // alive long enough.
            File.Copy("/bin/sleep", chat, true);
            Process processo = Process.Start(chat, "60");
            instalarChatSeguro2();
            servir("versao.php", "2.0.0.0\n");
            servir("filelistgz.html", "leiame.txt\n");
            servir("leiame.txt", "leia-me novo");

            // Responde "No" à pergunta quando ela aparecer.
            executarJanela(janela => new Thread(() =>
            {
                bool respondeu = false;
                // Polls for the question for up to 150 × 200 ms = 30 s.
                for (int i = 0; i < 150 && !respondeu; i++)
                {
                    Thread.Sleep(200);
                    threadDaJanela.Invoke(new MethodInvoker(() =>
                    {
                        foreach (Form form in Application.OpenForms)
                            if (!(form is JanelaAtualizacao))
                            {
                                // The question is the only other open form. Setting its
                                // DialogResult closes it with No.
                                form.DialogResult = DialogResult.No;
                                respondeu = true;
                                break;
                            }
                    }));
                }
            }) { IsBackground = true }.Start());
            processo.Kill();

            // The pause lets any late download show up in pedidos before the check.
            Thread.Sleep(2000);
            Assert.Equal(new[] { "versao.php", "filelistgz.html" }, pedidos);
        }

        [Theory]
        [InlineData("0.9.0.0", true, false)]
        [InlineData("1.0.0.1", true, true)]
        [InlineData("1.0.0.1", false, false)]
        [InlineData("versão inválida", true, false)]
        public void SoUmaVersaoMaisNovaQueAdoChatSeguro2Atualiza(string versaoServidor, bool comChatSeguro2, bool atualizar)
        {
            if (comChatSeguro2)
                instalarChatSeguro2();
            servir("versao.php", versaoServidor + "\n");
            servir("filelistgz.html", "leiame.txt\n");
            var verificador = new Verificador();
            var concluida = new ManualResetEventSlim();
            Verificador.BuscarEventArgs resultado = null;
            verificador.BuscaConcluida += (s, e) => { resultado = e; concluida.Set(); };

            verificador.verificar(new Uri("http://127.0.0.1:8765/versao.php"));

            Assert.True(concluida.Wait(30000, TestContext.Current.CancellationToken));
            Assert.Equal(atualizar, resultado.atualizar);
        }

        [Fact]
        public void BarraDeProgressoSomaOsArquivos()
        {
            servir("versao.php", "1.0.0.0\n");
            string barra = null, rotulo = null;

            // The check's response waits until aoAbrir finishes, so the window is still open
            // during these calls. It then closes with no update.
            executarJanela(janela =>
            {
                janela.Invoke(new MethodInvoker(() =>
                {
                    janela.calcularProgressbar("a.txt", 50, 100);
                    janela.calcularProgressbar("b.txt", 10, 20);
                    // b.txt's second report replaces its first: (50 + 100) / 2 = 75, and bytes are
                    // 100 + 200 = 300.
                    janela.calcularProgressbar("b.txt", 100, 200);
                    barra = ((ProgressBar)janela.Controls["progressBar1"]).Value.ToString();
                    rotulo = janela.Controls["label2"].Text;
                }));
            });

            Assert.Equal("75", barra);
            Assert.Equal("Downloading: 300 bytes. 75%", rotulo);
        }
    }
}
