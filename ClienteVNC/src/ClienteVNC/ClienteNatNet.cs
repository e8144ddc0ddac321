// Cliente do túnel: faz o login no servidor e repassa os bytes entre ele e o VNC local

using System;
using System.Net.Sockets; //for using socket class
using System.Net; //for using IPAddress Class
using System.IO;
using ServidorVNC;

namespace ClienteVNC
{
    /// <summary>
    /// Logs in to the tunnel server and waits for its command; after OPENVNC every read is passed
    /// unchanged to the VNC client held by Conexao. The constructor blocks until the session ends.
    /// </summary>
    class ClienteNatNet
    {
        int Porta;
        IPAddress IP;
        string HostName;
        string Username;
        string Password;
        TcpClient tcpClient;
        NetworkStream clientStream;
        Conexao conexao;

        public ClienteNatNet(Conexao conexao, UserId userid)
        {
            this.conexao = conexao;
            conexao.clientenatnet = this;

            this.Porta = userid.Porta;
            this.IP = userid.IP;
            this.HostName = userid.HostName;
            this.Username = userid.UserName;
            this.Password = userid.Password;

            try
            {
                if (conectar())
                {
                    RecebePacotes();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            close();
        }
        /// <summary>
        /// Connects and logs in: AUTH, then HostName, UserName and Password; the server answers OK or ERR.
        /// </summary>
        public bool conectar()
        {
            tcpClient = new TcpClient();
            tcpClient.Connect(IP, Porta);
            clientStream = tcpClient.GetStream();

            Console.WriteLine("Conectado ao servidor.");

            BinaryWriter escritor = new BinaryWriter(clientStream);
            escritor.Write((byte)COMANDOS.AUTH);
            escritor.Write(HostName);
            escritor.Write(Username);
            escritor.Write(Password);
            escritor.Flush();

            if (clientStream.ReadByte() != (int)COMANDOS.OK)
            {
                Console.WriteLine("Login recusado pelo servidor.");
                return false;
            }
            Console.WriteLine("Login aceito.");
            return true;
        }
        /// <summary>
        /// Waits for the server's command: CLOSE shuts the VNC server down; OPENVNC starts the VNC
        /// client and from then on each read goes unchanged to it, until the tunnel closes.
        /// </summary>
        public void RecebePacotes()
        {
            int comando = clientStream.ReadByte();
            if (comando == (int)COMANDOS.CLOSE)
            {
                Console.WriteLine("Servidor pediu o fechamento.");
                conexao.fecharVNCServer();
                return;
            }
            if (comando != (int)COMANDOS.OPENVNC)
            {
                return;
            }
            conexao.iniciaThreadVNC();

            while (true)
            {
                int bytesRead = 0;
                int bufferSize = tcpClient.ReceiveBufferSize;
                byte[] message = new byte[bufferSize];
                try
                {
                    bytesRead = clientStream.Read(message, 0, bufferSize);
                }
                catch (Exception)
                {
                    Console.WriteLine("SOCKET ERROR\n");
                    break;
                }

                if (bytesRead == 0)
                {
                    //server has disconnected
                    Console.WriteLine("SERVIDOR DESCONECTADO\n");
                    break;
                }
                conexao.enviarPacoteVNC(message, bytesRead);
            }
        }
        public void enviarPacote(Byte[] buffer, int bufferSize)
        {
            try
            {
                clientStream.Write(buffer, 0, bufferSize);
                clientStream.Flush();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }
        /// <summary>
        /// Ends the session; the VNC side is closed too, and its close ends both threads, this one included.
        /// </summary>
        public void close()
        {
            if (tcpClient != null)
            {
                tcpClient.Close();
            }
            if (conexao.clientevnc != null)
            {
                conexao.clientevnc.close();
            }
        }
    }
}
