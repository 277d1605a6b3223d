using System.Net;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The proxy of the engine settings; ApplyProxy makes it the default for web requests.</summary>
    public class ProxySettings
    {
        public bool UseProxy { get; set; }

        public string Address { get; set; }

        public int Port { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public void ApplyProxy()
        {
            if (!UseProxy || string.IsNullOrEmpty(Address))
            {
                return;
            }
            var proxy = new WebProxy(Address, Port);
            if (!string.IsNullOrEmpty(UserName))
            {
                proxy.Credentials = new NetworkCredential(UserName, Password);
            }
            WebRequest.DefaultWebProxy = proxy;
        }
    }
}
