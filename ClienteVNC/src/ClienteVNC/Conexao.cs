using System;
using System.Threading;

namespace ClienteVNC
{
    /// <summary>
    /// Owns the two relay threads and routes packets between the tunnel client and the VNC client.
    /// </summary>
    class Conexao
    {
        public ClienteNatNet clientenatnet;
        public ClienteVNC clientevnc;
        Thread threadCliente;
        Thread threadServidor;

        public UserId userid;

        // IP E PORTAS DO VNC LOCAL E SERVIDOR TCP/IP
        string iplocal = "0.0.0.0";
        int portalocal = 5900;

        public Conexao()
        {

        }

        public void iniciaThreads()
        {
            threadCliente = new Thread(iniciaClienteNatNet);
            threadCliente.Start();
        }
        public void iniciaThreadVNC()
        {
            threadServidor = new Thread(iniciaClienteVNC);
            threadServidor.Start();
        }
        public void fecharVNCServer()
        {
            try
            {
                string dirPath = System.Windows.Forms.Application.StartupPath;
                string filePath = dirPath + @"\tvnserver.exe";

                //ENCERRA O SERVIDOR DO VNC

                System.Diagnostics.Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = filePath;
                p.StartInfo.Arguments = " -controlapp -shutdown";

                p.Start();
                p.Close();

            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Aborts both relay threads; when called from one of them, that thread aborts itself last.
        /// </summary>
        public void fecharThreads()
        {
            if (threadServidor != null)
            {
                if (threadServidor.IsAlive && threadServidor != Thread.CurrentThread)
                {
                    threadServidor.Abort();
                }
            }
            if (threadCliente != null)
            {
                if (threadCliente.IsAlive)
                {
                    threadCliente.Abort();
                }
            }
            if (threadServidor == Thread.CurrentThread)
            {
                threadServidor.Abort();
            }
        }
        public void iniciaClienteNatNet()
        {
            this.clientenatnet = new ClienteNatNet(this, this.userid);
        }

        public void iniciaClienteVNC()
        {
            this.clientevnc = new ClienteVNC(this, this.userid);
        }

        /// <summary>
        /// Throws if the tunnel client has not been created yet.
        /// </summary>
        public void enviarPacoteNatNet(byte[] pacote, int bufferSize)
        {
            this.clientenatnet.enviarPacote(pacote, bufferSize);
        }
        public void enviarPacoteVNC(byte[] pacote, int bufferSize)
        {
            clientevnc.enviarPacote(pacote, bufferSize);
        }
    }
}
