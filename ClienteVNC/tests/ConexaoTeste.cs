using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ServidorVNC;
using Xunit;

namespace ClienteVNC.Tests
{
    // O teste faz o papel do servidor do túnel; o tvnserver.exe (stand-in) está na pasta do teste.
    // Os testes usam a mesma porta do VNC local: rodam um de cada vez.
    public class ConexaoTeste
    {
        readonly TcpListener servidor = new TcpListener(IPAddress.Loopback, 0);
        Conexao conexao;

        // Inicia o cliente como Program.Main, confere o login e responde OK ou ERR.
        NetworkStream logar(COMANDOS resposta)
        {
            servidor.Start();
            conexao = new Conexao();
            conexao.userid = new UserId
            {
                IP = IPAddress.Loopback,
                Porta = ((IPEndPoint)servidor.LocalEndpoint).Port,
                HostName = "maquina",
                UserName = "usuario",
                Password = "senha",
                IPVNC = "127.0.0.1",
                PortaVNC = 5900
            };
            conexao.iniciaThreads();
            NetworkStream tunel = servidor.AcceptTcpClient().GetStream();
            tunel.ReadTimeout = 30000;
            servidor.Stop();

            BinaryReader leitor = new BinaryReader(tunel);
            Assert.Equal((byte)COMANDOS.AUTH, leitor.ReadByte());
            Assert.Equal("maquina", leitor.ReadString());
            Assert.Equal("usuario", leitor.ReadString());
            Assert.Equal("senha", leitor.ReadString());
            tunel.WriteByte((byte)resposta);
            return tunel;
        }

        static string ler(NetworkStream fluxo, int quantidade)
        {
            byte[] buffer = new byte[quantidade];
            int lidos = 0, n = 1;
            while (lidos < quantidade && n > 0)
            {
                n = fluxo.Read(buffer, lidos, quantidade - lidos);
                lidos += n;
            }
            return Encoding.ASCII.GetString(buffer, 0, lidos);
        }

        static bool vncAberto()
        {
            try
            {
                using (new TcpClient("127.0.0.1", 5900))
                    return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        static void esperarVnc(bool aberto)
        {
            for (int i = 0; i < 75 && vncAberto() != aberto; i++)
                Thread.Sleep(200);
            Assert.Equal(aberto, vncAberto());
        }

        [Fact]
        public void LoginAceitoOClienteEsperaOComando()
        {
            using (NetworkStream tunel = logar(COMANDOS.OK))
            {
                tunel.ReadTimeout = 1500;
                Assert.Throws<IOException>(() => tunel.ReadByte());
                Assert.Null(conexao.clientevnc);
            }
        }

        [Fact]
        public void LoginRecusadoOClienteTerminaSemVnc()
        {
            using (NetworkStream tunel = logar(COMANDOS.ERR))
            {
                Assert.Equal(-1, tunel.ReadByte());
                Assert.Null(conexao.clientevnc);
                Assert.False(vncAberto());
            }
        }

        [Fact]
        public void SessaoRemotaRepassaNosDoisSentidosEFechaOVnc()
        {
            using (NetworkStream tunel = logar(COMANDOS.OK))
            {
                tunel.WriteByte((byte)COMANDOS.OPENVNC);
                Assert.Equal("RFB 003.008\n", ler(tunel, 12));

                byte[] mensagem = Encoding.ASCII.GetBytes("ola do visualizador");
                tunel.Write(mensagem, 0, mensagem.Length);
                Assert.Equal("ola do visualizador", ler(tunel, mensagem.Length));
            }
            esperarVnc(false);
        }

        [Fact]
        public void VncQueTerminaEncerraTambemORepasseDoTunel()
        {
            using (NetworkStream tunel = logar(COMANDOS.OK))
            {
                tunel.WriteByte((byte)COMANDOS.OPENVNC);
                Assert.Equal("RFB 003.008\n", ler(tunel, 12));
                Thread threadCliente = (Thread)typeof(Conexao)
                    .GetField("threadCliente", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(conexao);

                Process.Start(Application.StartupPath + "/tvnserver.exe", "-controlapp -shutdown");

                Assert.True(threadCliente.Join(15000), "O repasse do túnel continuou.");
            }
        }

        [Fact]
        public void CloseAntesDaSessaoEncerraOServidorVnc()
        {
            Process.Start(Application.StartupPath + "/tvnserver.exe", "-run");
            esperarVnc(true);

            using (NetworkStream tunel = logar(COMANDOS.OK))
            {
                tunel.WriteByte((byte)COMANDOS.CLOSE);
                Assert.Equal(-1, tunel.ReadByte());
            }
            esperarVnc(false);
        }
    }
}
