// Esse cliente VNC é multithreaded 

using System;
using System.Net.Sockets; //for using socket class
using System.Net; //for using IPAddress Class
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;
using System.Timers;

namespace ClienteVNC
{
    /// <summary>
    /// Relays bytes between the local VNC server and the tunnel client held by Conexao; the
    /// constructor itself blocks in the receive loop until the session ends.
    /// </summary>
    class ClienteVNC
    {
        int Porta;
        IPAddress IP;
        string HostName;
        string Username;
        string Password;
        string IPVNC;
        bool runAsAdmin;
        int PortaVNC;
        TcpClient tcpClient;
        NetworkStream clientStream;
        Conexao conexao;
        public Boolean onTunnel;
        System.Diagnostics.Process prc = new System.Diagnostics.Process();

        private System.Timers.Timer keepalive;

        public ClienteVNC(Conexao conexao, UserId userid)
        {
            this.conexao = conexao;
            // Registered before connecting so Conexao can forward tunnel traffic to this instance
            // as soon as it exists.
            conexao.clientevnc = this;

            this.Porta = userid.Porta;
            this.HostName = userid.HostName;

            this.IP = userid.IP;
            this.Username = userid.UserName;
            this.Password = userid.Password;
            this.IPVNC = userid.IPVNC;
            this.PortaVNC = userid.PortaVNC;
            this.runAsAdmin = userid.RunAsAdmin;
            keepalive = new System.Timers.Timer();

            // The handler is empty and Start is never called, so this timer never fires; only Stop
            // in close touches it.
            keepalive.Elapsed += new System.Timers.ElapsedEventHandler(eventoKeepAlive);
            keepalive.Interval = 10000; // 10 seconds

            try
            {
                if (conectar())
                {
                    // The value 10 is passed as the option value, which enables TCP keepalive with
                    // the system's default timing.
                    tcpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, 10);
                    // A read that waits longer than 60 seconds throws, which the receive loop
                    // treats as a socket error and ends the session.
                    tcpClient.ReceiveTimeout = 60000;
                    tcpClient.SendTimeout = 60000;

                    this.onTunnel = true;
                    // Blocks on this thread until the VNC side disconnects or errors; close below
                    // then runs a second shutdown pass.
                    RecebePacotes();
                }

                close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }
        private void abrirServidorVNC()
        {
            string dirPath = Application.StartupPath;
            string filePath = dirPath + @"\tvnserver.exe";

            //Verifica se já esta rodando o tvnserver
            Process[] procList = Process.GetProcessesByName("tvnserver");
            // A count of 0 or 1 starts a new server; two or more running instances trigger a
            // shutdown and restart instead.
            if (procList.Length <= 1)
            {
                try
                {
                    prc.StartInfo.FileName = filePath;
                    prc.StartInfo.Arguments = " -run";

                    if (runAsAdmin)
                    {
                        prc.StartInfo.UseShellExecute = true;
                        prc.StartInfo.Verb = "runas"; //run as administrator
                    }

                    prc.Start();
                }
                catch (Exception e)
                {
                    MessageBox.Show("Erro executando VNC:" + e.Message);
                    // A failed launch tears the session down at once, before conectar attempts to
                    // connect.
                    close();
                }
            }
            else
            {
                fechareabrirVNCServer();
            }
        }
        /// <summary>
        /// Asks the running tvnserver to shut down, waits, then relaunches it with the same
        /// elevation setting as the first start.
        /// </summary>
        public void fechareabrirVNCServer()
        {
            string dirPath = Application.StartupPath;
            string filePath = dirPath + @"\tvnserver.exe";

            //ENCERRA O SERVIDOR DO VNC

            try
            {
                Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = filePath;
                p.StartInfo.Arguments = " -controlapp -shutdown";

                p.Start();
                p.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            // Gives the old server time to exit before a new one binds the same port.
            Thread.Sleep(3000);
            // ABRE NOVAMENTE O SERVIDOR VNC
            try
            {
                prc.StartInfo.FileName = filePath;
                prc.StartInfo.Arguments = " -run";

                if (runAsAdmin)
                {
                    prc.StartInfo.UseShellExecute = true;
                    prc.StartInfo.Verb = "runas"; //run as administrator
                }


               
                prc.Start();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                close();
            }
        }
        public bool conectar()
        {
            abrirServidorVNC();
            // Fixed wait so the freshly started server is listening before the TCP connect; a
            // slower start makes the connect fail.
            Thread.Sleep(3000);
            // Connect to the remote endpoint
            try
            {
                tcpClient = new TcpClient(IPVNC, PortaVNC);
                clientStream = tcpClient.GetStream();

                Console.WriteLine("Conectado ao VNC.");

                return true;
            }
            catch (SocketException se)
            {
                MessageBox.Show("Não foi possível conectar-se ao VNC local: " + se.Message);
                // Failure also stops the tunnel thread, so the session never runs half-connected.
                conexao.fecharThreads();
                prc.Close();
                return false;
            }
        }
        /// <summary>
        /// Each read is forwarded unchanged to the tunnel; no framing is applied, so chunk
        /// boundaries follow whatever the socket returns.
        /// </summary>
        public void RecebePacotes()
        {
            while (true)
            {
                int bytesRead = 0;
                // The buffer is sized to the socket's receive buffer and reallocated on every
                // pass, so the array handed on is never overwritten later.
                int bufferSize = tcpClient.ReceiveBufferSize;

                byte[] message;
                try
                {
                    message = new byte[bufferSize];
                    bytesRead = clientStream.Read(message, 0, bufferSize);
                }
                catch (Exception)
                {
                    Console.WriteLine("SOCKET ERROR\n");
                    conexao.fecharThreads();
                    clientStream.Close();
                    tcpClient.Close();
                    close();
                    break;
                }

                // A zero-byte read means the VNC server closed its end of the connection.
                if (bytesRead == 0)
                {
                    //client has disconnected
                    Console.WriteLine("CLIENTE DESCONECTADO\n");
                    clientStream.Close();
                    tcpClient.Close();
                    conexao.fecharThreads();
                    close();
                    break;
                }

                if (this.onTunnel)
                {
                    // Only bytesRead bytes are valid; the rest of the array is unused.
                    conexao.enviarPacoteNatNet(message, bytesRead);
                }
            }
            Console.WriteLine("Disconnecting from server...");
            close();
        }
        /// <summary>
        /// Writes tunnel traffic to the VNC server; calls before the connection exists, or after it
        /// has closed, are silently dropped.
        /// </summary>
        public void enviarPacote(Byte[] buffer, int bufferSize)
        {
            if (tcpClient != null)
            {
                if (tcpClient.Connected)
                {
                    try
                    {
                        // Send the message to the connected TcpServer.
                        clientStream.Write(buffer, 0, bufferSize);
                        clientStream.Flush();
                    }
                    catch (Exception)
                    {
                        // Any write error ends the whole session, not only this packet.
                        close();
                    }
                }
            }
        }
        public void eventoKeepAlive(Object source, ElapsedEventArgs e)
        {
        }
        /// <summary>
        /// May run several times per session; killing a server that is not running fails quietly,
        /// and any later step that throws skips every step after it.
        /// </summary>
        public void close()
        {
            try
            {
                // Killing the launched process and also sending -controlapp -shutdown covers a
                // server that was started outside prc.
                try
                {
                    prc.Kill();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
                prc.Close();

                string dirPath = Application.StartupPath;
                string filePath = dirPath + @"\tvnserver.exe";

                //ENCERRA O SERVIDOR DO VNC
                Process p = new System.Diagnostics.Process();
                p.StartInfo.FileName = filePath;
                p.StartInfo.Arguments = " -controlapp -shutdown";
                p.Start();
                p.Close();

                clientStream.Close();
                tcpClient.Close();
                conexao.fecharThreads();
                keepalive.Stop();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
    }
}
