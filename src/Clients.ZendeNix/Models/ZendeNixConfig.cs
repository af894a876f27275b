/*
 * Settings shared by the clients here: server base address, credentials, payment lifetime in
 * seconds, point-of-sale key and a tips flag.
 */
namespace Clients.ZendeNix.Models
{
    public class ZendeNixConfig
    {
        public string Server { get; set; }

        public string ApiKey { get; set; }

        public string UserToken { get; set; }

        public int PayLifetimeInSecond { get; set; }

        public string PosKey { get; set; }

        public bool? TipsActivated { get; set; }
    }
}
