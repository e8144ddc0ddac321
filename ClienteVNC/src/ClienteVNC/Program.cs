using System;
using System.Configuration;
using System.Net;

namespace ClienteVNC
{
    static class Program
    {
        static void Main()
        {
            UserId userid = new UserId();
            userid.IP = IPAddress.Parse(ConfigurationManager.AppSettings["IP"]);
            userid.Porta = Int32.Parse(ConfigurationManager.AppSettings["Porta"]);
            userid.HostName = ConfigurationManager.AppSettings["HostName"];
            userid.UserName = ConfigurationManager.AppSettings["UserName"];
            userid.Password = ConfigurationManager.AppSettings["Password"];
            userid.IPVNC = ConfigurationManager.AppSettings["IPVNC"];
            userid.PortaVNC = Int32.Parse(ConfigurationManager.AppSettings["PortaVNC"]);
            userid.RunAsAdmin = Boolean.Parse(ConfigurationManager.AppSettings["RunAsAdmin"]);

            Conexao conexao = new Conexao();
            conexao.userid = userid;
            conexao.iniciaThreads();
        }
    }
}
