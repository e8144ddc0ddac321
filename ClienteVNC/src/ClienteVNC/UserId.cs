using System.Net; //for using IPAddress Class

namespace ClienteVNC
{
    /// <summary>
    /// Connection settings shared by both relay clients: tunnel endpoint and credentials plus the
    /// local VNC endpoint.
    /// </summary>
    class UserId
    {
        
        public int Porta { get; set; }
        public IPAddress IP { get; set; }
        public string HostName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string IPVNC { get; set; }
        public int PortaVNC { get; set; }
        public bool RunAsAdmin { get; set; }
    }
}
