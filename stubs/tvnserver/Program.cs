// Stand-in for tvnserver.exe, the local VNC server that ClienteVNC starts from its own folder.
// "-run": listens on 127.0.0.1:5900; each connection gets the line "RFB 003.008\n", then what it sends echoed back.
// "-controlapp -shutdown": ends the running "-run" instances, which watch a marker file in the temp folder.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace tvnserver
{
    static class Program
    {
        static readonly string marcador = Path.Combine(Path.GetTempPath(), "tvnserver.run");

        static void Main(string[] args)
        {
            if (args.Length == 1 && args[0] == "-run")
            {
                TcpListener ouvinte = new TcpListener(IPAddress.Loopback, 5900);
                ouvinte.Start();
                File.WriteAllText(marcador, "");
                new Thread(() =>
                {
                    while (File.Exists(marcador))
                        Thread.Sleep(200);
                    Environment.Exit(0);
                }) { IsBackground = true }.Start();
                while (true)
                {
                    TcpClient cliente = ouvinte.AcceptTcpClient();
                    new Thread(() => ecoar(cliente)) { IsBackground = true }.Start();
                }
            }
            if (args.Length == 2 && args[0] == "-controlapp" && args[1] == "-shutdown")
                File.Delete(marcador);
        }

        static void ecoar(TcpClient cliente)
        {
            try
            {
                NetworkStream fluxo = cliente.GetStream();
                byte[] buffer = Encoding.ASCII.GetBytes("RFB 003.008\n");
                fluxo.Write(buffer, 0, buffer.Length);
                buffer = new byte[4096];
                int lidos;
                while ((lidos = fluxo.Read(buffer, 0, buffer.Length)) > 0)
                    fluxo.Write(buffer, 0, lidos);
            }
            catch (IOException)
            {
            }
            cliente.Close();
        }
    }
}
