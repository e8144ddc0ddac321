// Stand-in for the tunnel server that ClienteVNC logs in to; it speaks the codes of COMANDOS.cs.
// Usage: ServidorTunel.exe PORTA_CLIENTE PORTA_VISUALIZADOR USUARIO SENHA (both ports on 127.0.0.1).
// A client sends AUTH, HostName, UserName, Password and gets OK or ERR. When a viewer connects, the
// logged-in client gets OPENVNC and bytes are relayed both ways until either side closes; then both close.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ServidorVNC;

namespace ServidorTunel
{
    static class Program
    {
        static void Main(string[] args)
        {
            TcpListener ouvinteCliente = new TcpListener(IPAddress.Loopback, Int32.Parse(args[0]));
            TcpListener ouvinteVisualizador = new TcpListener(IPAddress.Loopback, Int32.Parse(args[1]));
            ouvinteCliente.Start();
            ouvinteVisualizador.Start();
            Console.WriteLine("Clientes na porta " + args[0] + ", visualizadores na porta " + args[1] + ".");
            while (true)
            {
                TcpClient cliente = ouvinteCliente.AcceptTcpClient();
                try
                {
                    BinaryReader leitor = new BinaryReader(cliente.GetStream());
                    if (leitor.ReadByte() != (byte)COMANDOS.AUTH)
                        throw new IOException("esperava AUTH");
                    string hostName = leitor.ReadString();
                    string userName = leitor.ReadString();
                    bool aceito = userName == args[2] && leitor.ReadString() == args[3];
                    Console.WriteLine("AUTH de " + hostName + ", usuário " + userName + ": " + (aceito ? "OK" : "ERR"));
                    cliente.GetStream().WriteByte((byte)(aceito ? COMANDOS.OK : COMANDOS.ERR));
                    if (aceito)
                    {
                        TcpClient visualizador = ouvinteVisualizador.AcceptTcpClient();
                        Console.WriteLine("Visualizador conectado: OPENVNC.");
                        cliente.GetStream().WriteByte((byte)COMANDOS.OPENVNC);
                        Thread volta = new Thread(() => repassar(cliente, visualizador));
                        volta.Start();
                        repassar(visualizador, cliente);
                        volta.Join();
                        Console.WriteLine("Sessão encerrada.");
                    }
                }
                catch (IOException e)
                {
                    Console.WriteLine(e.Message);
                }
                cliente.Close();
            }
        }

        static void repassar(TcpClient de, TcpClient para)
        {
            byte[] buffer = new byte[8192];
            int lidos;
            try
            {
                while ((lidos = de.GetStream().Read(buffer, 0, buffer.Length)) > 0)
                    para.GetStream().Write(buffer, 0, lidos);
            }
            catch (Exception)
            {
            }
            de.Close();
            para.Close();
        }
    }
}
