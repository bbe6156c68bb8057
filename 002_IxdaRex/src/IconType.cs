/*
 * Holds a host's name, IP address and reply TTL; the three-argument constructor sets all of them,
 * while the empty one leaves them null and zero.
 */
using System.Net;

namespace IxdaRex
{
    public sealed class IconType
    {
        // Constructors

        public IconType()
        {
        }

        public IconType(string hostName, IPAddress address, byte replyTtl)
        {
            this.HostName = hostName;
            this.Address = address;
            this.ReplyTTL = replyTtl;
        }

        // Properties
        public string HostName { get; set; }

        public IPAddress Address { get; set; }

        public byte ReplyTTL { get; set; }
    }
}
